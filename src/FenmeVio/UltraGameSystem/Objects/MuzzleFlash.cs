using UnityEngine;

namespace FenmeVio.UltraGameSystem.Objects
{
    /// <summary>
    /// A weapon's muzzle flash: its object is shown briefly each time the weapon fires.
    /// </summary>
    public class MuzzleFlash : MonoBehaviour
    {
        [Tooltip("How long the flash stays visible.")]
        [SerializeField] protected float m_VisibleDuration = 0.05f;

        public void Show()
        {
            gameObject.SetActive(true);
            CancelInvoke(nameof(Hide));
            Invoke(nameof(Hide), m_VisibleDuration);
        }

        private void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
