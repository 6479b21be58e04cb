/*
 * Drives a helicopter's heads-up display from a HelicopterController every frame. It listens on
 * the attached character for the "ShowHelicopterFullScreenUI" signal. A signal carrying this
 * monitor's ID with show true stores the sent controller and activates the UI object; with show
 * false it clears the controller and hides the object. Awake records the design-time positions of
 * several elements, and Update offsets them from those positions using the controller's attitude,
 * climb rate, weapon aim and readiness, altitude, speed, health and immobilized state. While no
 * controller is stored, Update does nothing.
 */
using System;
using System.Drawing;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using FenmeVio.Shared.Signalling;

using FenmeVio.UltraGameSystem.Controllers;

using Color = UnityEngine.Color;
using Image = UnityEngine.UI.Image;
using Text = UnityEngine.UI.Text;

namespace FenmeVio.UltraGameSystem.Addons.UltraSeatingController.Addons.Helicopter.UI
{
    /// <summary>
    /// Displays the UI associated with a helicopter.
    /// </summary>
    public class HelicopterUIMonitor : UIMonitor
    {
        /// <summary>
        /// Compared with the id carried by each show signal. A signal whose id differs from this
        /// value, or is -1, is ignored, so several monitors can share one character.
        /// </summary>
        [Tooltip("The id reference to use")]
        [SerializeField]
        protected int m_ID = 0;

        [Tooltip("A reference to the container the I Beam will float around in")]
        [SerializeField]
        protected RectTransform m_IBeamContainer = null;

        [Tooltip("A reference to the I Beam.")]
        [SerializeField]
        protected RectTransform m_IBeam = null;

        [Tooltip("A reference to the pitch ladder.")]
        [SerializeField]
        protected RectTransform m_PitchLadder = null;
        
        [Tooltip("A reference to the pitch ladder pivot point.")]
        [SerializeField]
        protected RectTransform m_PitchLadderPivot = null;

        [Tooltip("A reference to the heading indicator (compass).")]
        [SerializeField]
        protected RectTransform m_HeadingIndicator = null;

        [Tooltip("A reference to the roll indicator pivot point.")]
        [SerializeField]
        protected RectTransform m_RollIndicatorPivot = null;

        [Tooltip("A reference to the vertical velocity indicator.")]
        [SerializeField]
        protected RectTransform m_VerticalVelocityIndicator = null;

        [Tooltip("A reference to the vertical velocity indicator container it will slide up and down in.")]
        [SerializeField]
        protected RectTransform m_VerticalVelocityIndicatorContainer = null;

        [Tooltip("A reference to the image to display if the pilots weapon 1 is ready.")]
        [SerializeField]
        protected Image m_PilotWeapon1ReadyImage = null;

        [Tooltip("A reference to the image to display if the pilots weapon 2 is ready.")]
        [SerializeField]
        protected Image m_PilotWeapon2ReadyImage = null;

        [Tooltip("A reference to the image to display if the copilots weapon 1 is ready.")]
        [SerializeField]
        protected Image m_CoPilotWeapon1ReadyImage = null;

        [Tooltip("A reference to the image to display if the copilots weapon 2 is ready")]
        [SerializeField]
        protected Image m_CoPilotWeapon2ReadyImage = null;

        [Tooltip("A reference to the container that the copilot weapon indicator will float around in.")]
        [SerializeField]
        protected RectTransform m_CoPilotWeaponIndicatorContainer = null;

        [Tooltip("A reference to the copilot weapon indicator.")]
        [SerializeField]
        protected RectTransform m_CoPilotWeaponIndicator = null;

        /// <summary>
        /// While IsCoPilotFiring is true the indicator takes this color. Otherwise it goes back to
        /// the color its Image had in Awake.
        /// </summary>
        [Tooltip("The color that the copilot weapon indicator will change to if the copilot is firing.")]
        [SerializeField]
        protected Color m_CoPilotFiringColor = Color.red;

        [Tooltip("A reference to the container the sideslip indicator will slide sideways in.")]
        [SerializeField]
        protected RectTransform m_SideSlipIndicatorContainer = null;

        [Tooltip("A reference to the side slip indicator.")]
        [SerializeField]
        protected RectTransform m_SideSlipIndicator = null;

        [Tooltip("A reference to the altitude fill bar.")]
        [SerializeField]
        protected Image m_AltitudeBar = null;

        [Tooltip("A reference to the throttle text.")]
        [SerializeField]
        protected Text m_ThrottleText = null;

        [Tooltip("A reference to the health text.")]
        [SerializeField]
        protected Text m_HealthText = null;

        [Tooltip("A reference to the sea level altitude text.")]
        [SerializeField]
        protected Text m_SeaLevelAltitudeText = null;

        [Tooltip("A reference to the radar altitude text.")]
        [SerializeField]
        protected Text m_RadarAltitudeText = null;

        [Tooltip("A reference to the airspeed text.")]
        [SerializeField]
        protected Text m_AirspeedText = null;

        [Tooltip("A reference to the warning image to display when immobilized.")]
        [SerializeField]
        protected Image m_WarningImage = null;

        /// <summary>
        /// Multiplied by the frame time to give the CrossFadeAlpha duration. A value of zero or
        /// less turns the flashing off, but the warning image is still shown.
        /// </summary>
        [Tooltip("The speed that the warning image will flash.")]
        [SerializeField]
        protected float m_WarningFlashSpeed = 3;

        [Tooltip("The maximum alpha to apply to the warning image and or children when the warning is flashing.")]
        [Range(0.01f, 1f)]
        [SerializeField]
        protected float m_MaxWarningFlashAlpha = 1;

        [Tooltip("Should the child warning images be faded when the warning flash is active?.")]
        [SerializeField]
        protected bool m_FadeWarningChildren = true;

        /// <summary>
        /// Master switch ANDed with the signal state in CanShowUI and OnShowHelicopterFullScreenUI.
        /// When false the UI object is never activated, whatever signals arrive.
        /// </summary>
        [SerializeField]
        protected bool m_CanShowUI = true;

        /// <summary>
        /// Set only by a show signal and cleared by a hide signal. While it is null, Update returns
        /// at once and no element moves.
        /// </summary>
        private HelicopterController m_HelicopterController = null;
        private bool m_FullScreenUIShown = false;
        /// <summary>
        /// Baseline positions captured in Awake. Update adds offsets to these instead of to the
        /// current positions, so the offsets do not build up from frame to frame.
        /// </summary>
        private Vector2 m_OriginalHeading = Vector2.zero;
        private float m_OriginalVerticalVelocityXPos = 0;
        private float m_OriginalPitchLadderYPos = 0;

        /// <summary>
        /// Filled only in Awake, and only when fading children is enabled at that time.
        /// GetComponentsInChildren also returns the warning image's own Image.
        /// </summary>
        private Image[] m_WarningImageChildren = null;
        private Image m_CoPilotWeaponIndicatorImage = null;
        private Color m_OriginalCoPilotWeaponIndicatorColor;
        /// <summary>
        /// Grows only while a controller is attached, because Update returns before this point
        /// otherwise. It is the input to the PingPong that sets the warning alpha.
        /// </summary>
        private float m_WarningFlashTime = 0f;

        public int ID { get { return m_ID; } set { m_ID = value; } }

        /// <summary>
        /// Captures layout baselines and component lookups once, so Update does not need to look
        /// them up every frame.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if(m_HeadingIndicator)
            {
                m_OriginalHeading = m_HeadingIndicator.anchoredPosition;
            }

            if(m_VerticalVelocityIndicator)
            {
                m_OriginalVerticalVelocityXPos = m_VerticalVelocityIndicator.anchoredPosition.x;
            }

            if(m_PitchLadder)
            {
                m_OriginalPitchLadderYPos = m_PitchLadder.anchoredPosition.y;
            }

            if(m_WarningImage && m_FadeWarningChildren)
            {
                m_WarningImageChildren = m_WarningImage.GetComponentsInChildren<Image>();
            }

            if(m_CoPilotWeaponIndicator)
            {
                m_CoPilotWeaponIndicatorImage = m_CoPilotWeaponIndicator.GetComponent<Image>();
                // Saved so the indicator can go back to its authored color when the copilot stops
                // firing.
                m_OriginalCoPilotWeaponIndicatorColor = m_CoPilotWeaponIndicatorImage.color;
            }
        }

        /// <summary>
        /// Moves the show-signal subscription from the previous character to the new one.
        /// </summary>
        protected override void OnCharacterAttached(GameObject character)
        {
            if(m_Character != null)
            {
                // Must run before the base call replaces m_Character. Otherwise the old
                // character's subscription could not be found and its signals would still reach
                // this monitor.
                SignalDispatcher.UnregisterSignal<int, bool, HelicopterController>(m_Character, "ShowHelicopterFullScreenUI", OnShowHelicopterFullScreenUI);
            }

            // Sets the new character reference.
            base.OnCharacterAttached(character);

            if(m_Character == null)
            {
                return;
            }

            SignalDispatcher.RegisterSignal<int, bool, HelicopterController>(m_Character, "ShowHelicopterFullScreenUI", OnShowHelicopterFullScreenUI);
            // Right after an attach, the object is visible only if a show signal has already been
            // received and m_CanShowUI is set.
            m_GameObject.SetActive(CanShowUI());
        }

        private void Update()
        {
            if (m_HelicopterController == null)
            {
                return;
            }

            m_WarningFlashTime += Time.deltaTime;

            // The same roll rotation is shared by the roll indicator pivot and the pitch ladder
            // pivot, so the ladder tilts with the roll indicator.
            Quaternion roll = Quaternion.AngleAxis(m_HelicopterController.Roll, Vector3.forward);

            if (m_RollIndicatorPivot)
            {
                m_RollIndicatorPivot.rotation = roll;
            }

            if (m_PitchLadderPivot)
            {
                m_PitchLadderPivot.rotation = roll;
            }

            if(m_PitchLadder)
            {
                // The ladder height is taken to cover 90 degrees of pitch. For example, with a
                // height of 900 and a Pitch of 10, the ladder moves up 100 from its baseline. Its
                // x is forced to 0.
                m_PitchLadder.anchoredPosition = new Vector2(
                    0.0f,
                    m_OriginalPitchLadderYPos + (m_HelicopterController.Pitch * (m_PitchLadder.rect.height / 90.0f)));
            }

            if(m_HeadingIndicator)
            {
                // The strip width is taken to cover 720 degrees of heading. For example, with a
                // width of 1440 and a Heading of 90, x moves 180 from the baseline. The baseline y
                // is kept.
                m_HeadingIndicator.anchoredPosition = new Vector2(
                    m_OriginalHeading.x + (m_HelicopterController.Heading * m_HeadingIndicator.rect.width / 720.0f),
                    m_OriginalHeading.y);
            }

            if (m_VerticalVelocityIndicator)
            {
                // The rate is divided by MaxRateOfClimb when positive, and by MaxRateOfDescent
                // otherwise. It is then scaled to half the container height. For example, a climb
                // rate of 5 with a maximum of 10 in a 200-high container gives y = 50. The x stays
                // at its baseline.
                m_VerticalVelocityIndicator.anchoredPosition = new Vector2(
                    m_OriginalVerticalVelocityXPos,
                    (m_HelicopterController.RateOfClimb / (m_HelicopterController.RateOfClimb > 0 ? m_HelicopterController.MaxRateOfClimb : m_HelicopterController.MaxRateOfDescent) *
                    m_VerticalVelocityIndicatorContainer.rect.height / 2.0f));
            }
            
            if(m_CoPilotWeaponIndicator)
            {
                // The travel from the centre is half of the container size minus the indicator
                // size, so at the yaw or pitch limit the indicator's edge meets the container's
                // edge. The z of the Vector3 is dropped when it is assigned to anchoredPosition.
                m_CoPilotWeaponIndicator.anchoredPosition =
                    new Vector3((m_CoPilotWeaponIndicatorContainer.rect.width - m_CoPilotWeaponIndicator.rect.width) / 2.0f * m_HelicopterController.CoPilotWeaponYaw / m_HelicopterController.CoPilotWeaponYawLimit,
                                m_HelicopterController.CoPilotWeaponIndicatorOffset.y + 
                                (m_CoPilotWeaponIndicatorContainer.rect.height - m_CoPilotWeaponIndicator.rect.height) / 2.0f * m_HelicopterController.CoPilotWeaponPitch / m_HelicopterController.CoPilotWeaponPitchLimit, 0);

                if (m_CoPilotWeaponIndicatorImage)
                {
                    // Reapplied every frame, so the color follows IsCoPilotFiring without any
                    // event handling.
                    m_CoPilotWeaponIndicatorImage.color = m_HelicopterController.IsCoPilotFiring ? m_CoPilotFiringColor : m_OriginalCoPilotWeaponIndicatorColor;
                }
            }

            // Each ready image is enabled only while the matching CanPilotFire or CanCoPilotFire
            // index (0 or 1) returns true.
            if (m_PilotWeapon1ReadyImage)
            {
                m_PilotWeapon1ReadyImage.enabled = m_HelicopterController.CanPilotFire(0);
            }

            if (m_PilotWeapon2ReadyImage)
            {
                m_PilotWeapon2ReadyImage.enabled = m_HelicopterController.CanPilotFire(1);
            }

            if(m_CoPilotWeapon1ReadyImage)
            {
                m_CoPilotWeapon1ReadyImage.enabled = m_HelicopterController.CanCoPilotFire(0);
            }

            if(m_CoPilotWeapon2ReadyImage)
            {
                m_CoPilotWeapon2ReadyImage.enabled = m_HelicopterController.CanCoPilotFire(1);
            }

            if(m_SideSlipIndicator)
            {
                // Travel is the container width minus the indicator width, scaled by SideSlip over
                // the container width. For example, with a container of 200, an indicator of 20
                // and a SideSlip of 50, x = 180 * 50 / 200 = 45. The y is left unchanged.
                m_SideSlipIndicator.anchoredPosition = new Vector2(
                    (m_SideSlipIndicatorContainer.rect.width - m_SideSlipIndicator.rect.width) * m_HelicopterController.SideSlip / m_SideSlipIndicatorContainer.rect.width,
                    m_SideSlipIndicator.anchoredPosition.y);
            }

            if(m_IBeam)
            {
                // The container size multiplies and then divides each term, so x works out to -2 ×
                // YawTorque and y to -2 × EngineVelocity. For example, a YawTorque of 5 puts x at
                // -10.
                m_IBeam.anchoredPosition = new Vector2((m_IBeamContainer.rect.width * -m_HelicopterController.YawTorque / m_IBeamContainer.rect.width) * 2.0f,
                                                       (m_IBeamContainer.rect.height * -m_HelicopterController.EngineVelocity / m_IBeamContainer.rect.height) * 2.0f);
            }

            if(m_ThrottleText)
            {
                // Shows four decimal places, so a throttle of 0.5 shows as "0.5000".
                m_ThrottleText.text = m_HelicopterController.SmoothedThrottleInput.ToString("F4");
            }

            if(m_SeaLevelAltitudeText)
            {
                // The altitude values are rounded up, while airspeed below is rounded down. For
                // example, 12.1 shows as 13 here, but an airspeed of 12.9 shows as 12.
                m_SeaLevelAltitudeText.text = Mathf.CeilToInt(m_HelicopterController.LocalisedAltitudeAboveSeaLevel).ToString() + "B";
            }

            if (m_RadarAltitudeText)
            {
                m_RadarAltitudeText.text = Mathf.CeilToInt(m_HelicopterController.LocalisedRadarAltitude).ToString() + "f";
            }

            if (m_AirspeedText)
            {
                m_AirspeedText.text = Mathf.FloorToInt(m_HelicopterController.LocalisedAirSpeed).ToString() + "kt";
            }

            if(m_HealthText)
            {
                m_HealthText.text = Mathf.CeilToInt(m_HelicopterController.HealthValue).ToString() + "%";
            }

            if (m_AltitudeBar)
            {
                // Both altitudes are turned into fractions of MaxAltitude before they are
                // compared.
                float barAlt = (m_HelicopterController.LocalisedAltitudeAboveSeaLevel / m_HelicopterController.MaxAltitude);
                float radarAlt = (m_HelicopterController.LocalisedRadarAltitude / m_HelicopterController.MaxAltitude);

                float offset = Mathf.Abs(barAlt - radarAlt);

                // The fill is the sea-level fraction minus the absolute gap to the radar fraction.
                // For example, 0.6 and 0.4 give 0.6 - 0.2 = 0.4, and 0.4 and 0.6 give 0.4 - 0.2 =
                // 0.2.
                m_AltitudeBar.fillAmount = (barAlt - offset);
            }

            if(m_WarningImage)
            {
                if (m_HelicopterController.Immobilized)
                {
                    // The activeInHierarchy checks mean SetActive is called only when the state
                    // actually changes, not every frame.
                    if (!m_WarningImage.gameObject.activeInHierarchy)
                    {
                        m_WarningImage.gameObject.SetActive(true);
                    }

                    if (m_WarningFlashSpeed > 0)
                    {
                        // PingPong bounces between 0 and m_MaxWarningFlashAlpha. For example, with
                        // a maximum of 1, a time of 1.5 gives 0.5 and a time of 2 gives 0.
                        float alpha = Mathf.PingPong(m_WarningFlashTime, m_MaxWarningFlashAlpha);
                        float speed = Time.deltaTime * m_WarningFlashSpeed;

                        if (m_FadeWarningChildren)
                        {
                            // When children are faded, the parent is faded only through its own
                            // entry in this array, not through the else branch.
                            for (int i = 0; i < m_WarningImageChildren.Length; i++)
                            {
                                m_WarningImageChildren[i].CrossFadeAlpha(alpha, speed, false);
                            }
                        }
                        else
                        {
                            m_WarningImage.CrossFadeAlpha(alpha, speed, false);
                        }
                    }
                }
                else if (m_WarningImage.gameObject.activeInHierarchy)
                {
                    m_WarningImage.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Handler for the character's "ShowHelicopterFullScreenUI" signal. It stores or clears the
        /// controller that Update reads, then sets the object's visibility.
        /// </summary>
        private void OnShowHelicopterFullScreenUI(int id, bool show, HelicopterController helicopterController)
        {
            Debug.Log(string.Format("OnShowItemUI: {0}, {1}, {2}", id, show, helicopterController));
            // An id of -1 is rejected even when m_ID is -1, so a -1 signal never reaches any
            // monitor.
            if(id == -1 || id != m_ID)
            {
                return;
            }

            m_FullScreenUIShown = show;

            if (show)
            {
                m_HelicopterController = helicopterController;
            }
            else
            {
                // Clearing the reference is what stops Update from touching the elements after a
                // hide signal.
                m_HelicopterController = null;
            }

            // Gives the same result as CanShowUI() now that m_FullScreenUIShown has been updated.
            m_GameObject.SetActive(m_CanShowUI && show);
        }

        /// <summary>
        /// Both the inspector switch and the latest show signal must be true. Before any show
        /// signal arrives, this returns false.
        /// </summary>
        protected override bool CanShowUI()
        {
            return m_CanShowUI && m_FullScreenUIShown;
        }
    }
}
