using FenmeVio.Shared.Signalling;
using UnityEngine;

namespace FenmeVio.UltraGameSystem.Character
{
    /// <summary>
    /// Health of a character or object: healed up to its maximum, damaged unless invincible, and
    /// dispatching "Die" with the attacker once when it reaches zero.
    /// </summary>
    public class Health : MonoBehaviour, IDamageableObject
    {
        [Tooltip("The maximum health; healing stops here.")]
        [SerializeField] protected float m_MaxValue = 100f;
        [Tooltip("The current health; at zero the object dies.")]
        [SerializeField] protected float m_Value = 100f;
        [Tooltip("Does the object ignore all damage?")]
        [SerializeField] protected bool m_Invincible;

        private bool m_Dead;

        public float Value { get => m_Value; }
        public float MaxValue { get => m_MaxValue; }
        public bool Invincible { get => m_Invincible; set => m_Invincible = value; }

        public bool Heal(float amount)
        {
            // Nothing heals a dead object or one already at its maximum.
            if (m_Dead || m_Value >= m_MaxValue)
            {
                return false;
            }
            m_Value = Mathf.Min(m_Value + amount, m_MaxValue);
            return true;
        }

        public void Damage(float amount)
        {
            Damage(amount, null);
        }

        public void Damage(IDamageableObject.DamageInfo damageInfo)
        {
            Damage(damageInfo.Amount, damageInfo.Attacker);
        }

        public void Damage(float amount, GameObject attacker)
        {
            if (m_Invincible || m_Dead)
            {
                return;
            }
            m_Value = Mathf.Max(m_Value - amount, 0f);
            if (m_Value <= 0f)
            {
                m_Dead = true;
                SignalDispatcher.DispatchSignal(gameObject, "Die", attacker);
            }
        }
    }
}
