using UnityEngine;

namespace FenmeVio.UltraGameSystem.Objects
{
    /// <summary>
    /// A bullet's visible trail: travels to the hit point, then destroys itself.
    /// </summary>
    public class Tracer : MonoBehaviour
    {
        [Tooltip("Metres per second.")]
        [SerializeField] protected float m_Speed = 300f;

        private Vector3 m_HitPoint;

        public void Initialize(Vector3 hitPoint)
        {
            m_HitPoint = hitPoint;
        }

        private void Update()
        {
            transform.position = Vector3.MoveTowards(transform.position, m_HitPoint, m_Speed * Time.deltaTime);
            if (transform.position == m_HitPoint)
            {
                Destroy(gameObject);
            }
        }
    }
}
