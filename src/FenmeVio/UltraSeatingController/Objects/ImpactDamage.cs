/*
 * Holds inspector-tuned impact thresholds, damage amounts and a layer filter, with separate
 * horizontal and vertical values. The class shown declares no methods of its own.
 */
using UnityEngine;

namespace FenmeVio.UltraSeatingController.Objects
{
    public class ImpactDamage : MonoBehaviour
    {
        [Tooltip("Horizontal collision force must be above this threshold to do damage.")]
        [SerializeField] protected float m_HorizontalImpactThreshold = 5f;

        [Tooltip("Vertical collision force must be above this threshold to do damage.")]
        [SerializeField] protected float m_VerticalImpactThreshold = 5f;

        [Tooltip("How much base damage to apply when collision force is above the threshold (multiplies by collision force).")]
        [SerializeField] protected float m_HorizontalImpactDamageAmount = 5f;

        [Tooltip("How much base damage to apply when collision force is above the threshold (multiplies by collision force).")]
        [SerializeField] protected float m_VerticalImpactDamageAmount = 5f;

        /// <summary>
        /// A mask value of 1 sets only the bit for layer 0, the Default layer.
        /// </summary>
        [SerializeField] protected LayerMask m_ImpactLayers = 1;
    }
}
