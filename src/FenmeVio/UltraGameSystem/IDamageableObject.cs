using FenmeVio.UltraGameSystem.Inventory;
using UnityEngine;

namespace FenmeVio.UltraGameSystem
{
    /// <summary>
    /// Something that can be healed and damaged.
    /// </summary>
    public interface IDamageableObject
    {
        /// <summary>
        /// What one hit did: who caused it, how much, where, and with what.
        /// </summary>
        public class DamageInfo
        {
            public ulong ClientId;
            public float Amount;
            public Vector3 Point;
            public Vector3 Direction;
            public GameObject Attacker;
            public IDamageInflictor Source;

            public DamageInfo(ulong clientId, float amount, Vector3 point, Vector3 direction, GameObject attacker, IDamageInflictor source)
            {
                ClientId = clientId;
                Amount = amount;
                Point = point;
                Direction = direction;
                Attacker = attacker;
                Source = source;
            }
        }

        bool Invincible { get; set; }

        /// <summary>
        /// Heals by the amount; false when nothing was healed.
        /// </summary>
        bool Heal(float amount);

        void Damage(float amount);

        void Damage(float amount, GameObject attacker);

        void Damage(DamageInfo damageInfo);
    }
}
