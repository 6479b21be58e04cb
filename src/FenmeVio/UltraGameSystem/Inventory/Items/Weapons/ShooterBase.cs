/*
 * Turns a held trigger into networked weapon fire for the player who wields the weapon. Each
 * frame, Update passes the IsFiring input to TryFire, and CanUseItem gates it by owner, a use-rate
 * cooldown, reload state and clip ammo. Each round either spawns a network projectile or casts a
 * hitscan ray, and the server does that work: clients send their aim and ammo counts through
 * server RPCs that only the registered owner client may send. Initialize, run on network spawn,
 * caches the hierarchy, audio source and hit buffer, and Register must attach a wielder before
 * anything fires. Hitscan results reach every client as tracers through a client RPC, while
 * recoil, smoke, muzzle flash and sound play only on the instance that fired.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using FenmeVio.UltraGameSystem.Addons.UltraSeatingController;
using FenmeVio.UltraGameSystem.CharacterController.Camera;
using FenmeVio.UltraGameSystem.Character;
using FenmeVio.UltraGameSystem.Objects;
using FenmeVio.Shared.Debugging;
using Unity.Netcode;

namespace FenmeVio.UltraGameSystem.Inventory.Items.Weapons
{
    /// <summary>
    /// Base class for any weapon that can be shot or fired. This class can
    /// be overriden or used directly.
    /// </summary>
    [RequireComponent(typeof(UnityEngine.AudioSource))]
    public class ShooterBase : NetworkBehaviour, IWeaponItem, IDamageInflictor
    {
        /// <summary>
        /// TryFire treats SemiAutomatic and Single alike: one Fire for each trigger pull. Burst
        /// schedules up to BurstCount delayed Fire calls per use, and FullyAutomatic keeps firing
        /// at the UseRate while the trigger is held.
        /// </summary>
        public enum Firemode
        {
            SemiAutomatic,
            FullyAutomatic,
            Burst,
            Single,
        }

        [Tooltip("Should the FullScreen UI be shown(access by code for switching on and off, or test here in inspector)")]
        [SerializeField] 
        protected bool m_ShowFullScreenUI = false;

        [Tooltip("The FullScreen UI ID of the UI Monitor that the item should use.(-1 for off)")]
        [SerializeField] protected int m_FullScreenUIID = -1;
        public int FullScreenUIID { get => m_FullScreenUIID; }

        public bool ShowFullScreenUI
        {
            get => m_ShowFullScreenUI;
            set => m_ShowFullScreenUI = value;
        }

        [Tooltip("Specifies the audio clips that should be played when the weapon is used.")]
        [SerializeField]
        protected AudioClip[] m_UseAudioClips;
        public AudioClip[] UseAudioClips => m_UseAudioClips;

        [Tooltip("The optional audio clip to play when the weapon is reloaded.")]
        [SerializeField]
        protected AudioClip m_ReloadAudioClip;

        [Tooltip("The ID of the UI Monitor that the item should use.")]
        [SerializeField]
        protected int m_UIMonitorID;
        public int UIMonitorID { get => m_UIMonitorID; set => m_UIMonitorID = value; }

        [Tooltip("The sprite representing the icon.")]
        [SerializeField]
        protected Sprite m_Icon;
        public Sprite Icon { get => m_Icon; set => m_Icon = value; }

        [Tooltip("Should the crosshairs be shown when the item aims?")]
        [SerializeField]
        protected bool m_ShowCrosshairsOnAim = true;
        public bool ShowCrosshairsOnAim { get => m_ShowCrosshairsOnAim; set => m_ShowCrosshairsOnAim = value; }

        [Tooltip("The sprite used for the center crosshairs image.")]
        [SerializeField]
        protected Sprite m_CenterCrosshairs;
        public Sprite CenterCrosshairs => m_CenterCrosshairs;

        [Tooltip("The offset of the quadrant crosshairs sprites.")]
        [SerializeField]
        protected float m_QuadrantOffset = 5f;
        public float QuadrantOffset { get => m_QuadrantOffset; set => m_QuadrantOffset = value; }

        [Tooltip("The max spread of the quadrant crosshairs sprites caused by a recoil or reload.")]
        [SerializeField]
        protected float m_MaxQuadrantSpread = 10f;
        public float MaxQuadrantSpread { get => m_MaxQuadrantSpread; set => m_MaxQuadrantSpread = value; }

        [Tooltip("The amount of damping to apply to the spread offset.")]
        [SerializeField]
        protected float m_QuadrantSpreadDamping = 0.05f;
        public float QuadrantSpreadDamping { get => m_QuadrantSpreadDamping; set => m_QuadrantSpreadDamping = value; }

        [Tooltip("The sprite used for the left crosshairs image.")]
        [SerializeField]
        protected Sprite m_LeftCrosshairs;
        public Sprite LeftCrosshairs => m_LeftCrosshairs;

        [Tooltip("The sprite used for the top crosshairs image.")]
        [SerializeField]
        protected Sprite m_TopCrosshairs;
        public Sprite TopCrosshairs => m_TopCrosshairs;

        [Tooltip("The sprite used for the right crosshairs image.")]
        [SerializeField]
        protected Sprite m_RightCrosshairs;
        public Sprite RightCrosshairs => m_RightCrosshairs;

        [Tooltip("The sprite used for the bottom crosshairs image.")]
        [SerializeField]
        protected Sprite m_BottomCrosshairs;
        public Sprite BottomCrosshairs => m_BottomCrosshairs;

        [Tooltip("The slot the Pickup uses")]
        [SerializeField]
        protected int m_SlotID = 0;
        public int SlotID => m_SlotID;

        [Tooltip("How much force to apply to the object that is firing (if it has a rigidbody).")]
        [SerializeField]
        protected float m_FireForce;

        [Tooltip("The location that the projectile should be fired from.")]
        [SerializeField]
        protected Transform m_FireLocation;
        public Transform FirePointLocation => m_FireLocation;

        [Tooltip("The location that the muzzle flash should spawn.")]
        [SerializeField]
        protected Transform m_MuzzleFlashLocation;
        public Transform MuzzleFlashLocation => m_MuzzleFlashLocation;

        [Tooltip("The location that the tracer should spawn.")]
        [SerializeField]
        protected Transform m_TracerLocation;
        public Transform TracerLocation => m_TracerLocation;

        [Tooltip("The location that the shell should spawn.")]
        [SerializeField]
        protected Transform m_ShellLocation;
        public Transform ShellLocation => m_ShellLocation;

        [Tooltip("The location that the smoke should spawn.")]
        [SerializeField]
        protected Transform m_SmokeLocation;
        public Transform SmokeLocation => m_SmokeLocation;

        [Tooltip("Optionally specify a projectile/grenade that the weapon should use.")]
        [SerializeField]
        protected GameObject m_Projectile;
        public GameObject Projectile => m_Projectile;

        [Tooltip("Should the renderers attached to the weapon be changed to Overlay when in First Person perspective?")]
        [SerializeField]
        protected bool m_UseFirstPersonLayers = true;

        // Object References
        protected BoardSource m_BoardSource;
        protected GameObject m_GameObject;
        /// <summary>
        /// Rigidbody on the root of the hierarchy. It receives the recoil impulse, and its velocity
        /// can be added to projectiles. It may be null.
        /// </summary>
        protected Rigidbody m_RootRigidbody;
        protected GameObject m_RootGameObject;
        protected Renderer[] m_Renderers;
        /// <summary>
        /// Holds the layer of each renderer in m_Renderers, matched by index, as captured in
        /// Initialize.
        /// </summary>
        protected int[] m_OriginalRenderersLayers;
        protected AudioSource m_AudioSource;
        /// <summary>
        /// Preallocated hit buffer for RaycastNonAlloc. Initialize sizes it once from
        /// m_MaxHitscanCollisionCount, so changing that count later does not resize it.
        /// </summary>
        private RaycastHit[] m_HitscanRaycastHits;
        /// <summary>
        /// The wielder as passed to Register. It is null until a player registers and again after
        /// unregistering.
        /// </summary>
        protected GameObject m_Owner;
        public GameObject SourceOwner => m_Owner;
        /// <summary>
        /// This is the root of the whole hierarchy, not the weapon object itself.
        /// </summary>
        public GameObject SourceGameObject => m_RootGameObject;

        /// <summary>
        /// Network client id of the wielder, copied from the player's NetworkObject in Register.
        /// After an unregister it holds ulong.MaxValue, which stops clients from sending fire RPCs.
        /// </summary>
        protected ulong m_OwnerClientID;

        /// <summary>
        /// Starts empty so the ownership loops in Register do nothing before Initialize fills it.
        /// </summary>
        protected ClientToServerTransform[] m_ClientToServerTransforms = new ClientToServerTransform[0];
        /// <summary>
        /// Raised at the end of every Register call with the locomotion's GameObject, or with null
        /// when the weapon is unregistered.
        /// </summary>
        public event UnityAction<GameObject> SetOwnerEvent;

        protected CameraController m_CameraController;
        protected ICharacterLocomotion m_CharacterLocomotion;
        /// <summary>
        /// A projectile that already exists. When it is set, the projectile path moves and
        /// unparents it instead of probing the safety distance, and every shot clears it.
        /// </summary>
        private GameObject m_SpawnedProjectile;

        /// <summary>
        /// Time of the latest frame in which the trigger counted as held. Update keeps calling
        /// TryFire until m_StopUseAbilityDelay seconds after it, and negative infinity closes that
        /// window at once.
        /// </summary>
        private float m_LastUseTime;
        /// <summary>
        /// Earliest Time.time at which CanUseItem allows another use. TryFire moves it forward by
        /// m_UseRate.
        /// </summary>
        private float m_NextAllowedUseTime;
        private bool m_IsFiring;
        /// <summary>
        /// Set after a semi-automatic or single shot. Update clears it only once m_IsFiring goes
        /// false, so the trigger must be released and pressed again.
        /// </summary>
        private bool m_AwaitTriggerRelease;

        protected bool m_HasClientToServerTransforms;
        /// <summary>
        /// Input flag that Update reads each frame. Setting it to true is what starts firing.
        /// </summary>
        public bool IsFiring { get => m_IsFiring; set => m_IsFiring = value; }

        [Tooltip("Should the BoardSource rigidbody velocity be added to the projectile?")]
        [SerializeField]
        protected bool m_AddObjectVelocityToProjectile = true;

        [Tooltip("When the projectile is spawned, if it will collide with this weapons BoardSource, then it will be moved this far forward.\nNOTE: Has no effect on Major Item Setups.")]
        [SerializeField, Min(0f)]
        protected float m_ProjectileSafetyDistance = 3f;
        public float ProjectileSafetyDistance { get => m_ProjectileSafetyDistance; set => m_ProjectileSafetyDistance = value; }

        /// <summary>
        /// Radius of the sphere used by both the safety cast and the overlap test in
        /// ProjectileFire.
        /// </summary>
        [Tooltip("The cast radius for collision checks between this weapons BoardSource and the projectile that will be fired.\nNOTE: Has no effect on Major Item Setups.")]
        [SerializeField, Min(0f)]
        protected float m_ProjectileSafetyRadius = 0.15f;
        public float ProjectileSafetyRadius { get => m_ProjectileSafetyRadius; set => m_ProjectileSafetyRadius = value; }

        public UnityEngine.AudioSource AudioSource => m_AudioSource;
        
        /// <summary>
        /// ProjectileFire compares this with the absolute dot product of the barrel forward and the
        /// aim. Because that value is never below 0, the default of -1 never triggers the fallback.
        /// </summary>
        [Tooltip("The sensitivity amount for how much the weapon must be looking in the look source direction (-1 is least sensitive and 1 is most).")]
        [Range(-1, 1)]
        [SerializeField]
        protected float m_LookSensitivity = -1;

        /// <summary>
        /// Minimum time between TryFire uses, counted once for a whole burst. If it is shorter than
        /// (BurstCount - 1) * BurstDelay, Fire calls from one burst can still be pending when the
        /// next burst is scheduled.
        /// </summary>
        [Tooltip("The amount of time that must elapse before the item can be used again.")]
        [SerializeField]
        protected float m_UseRate = 0.5f;
        public float UseRate => m_UseRate;

        /// <summary>
        /// Length of the window after the trigger was last held during which Update still calls
        /// TryFire.
        /// </summary>
        [Tooltip("The amount of extra time it takes for the ability to stop after use.")]
        [SerializeField]
        protected float m_StopUseAbilityDelay = 1f;
        public float StopUseAbilityDelay => m_StopUseAbilityDelay;

        [Tooltip("The duration of the reload.")]
        [SerializeField]
        protected float m_ReloadDuration = 1.5f;

        /// <summary>
        /// Zero or below means infinite: Initialize and Reload then keep the reserve at
        /// int.MaxValue.
        /// </summary>
        [Tooltip("The maximum amount of ammo the weapon can hold. (TIP: 0 or less for Infinite ammo)")]
        [SerializeField]
        protected int m_MaxAmmo = -1;
        
        [Tooltip("Specifies if the weapon should automatically reload when the clip is empty.")]
        [SerializeField]
        protected bool m_AutoReload = true;
        public bool IsFirstPerson { get => m_IsFirstPerson; set => m_IsFirstPerson = value; }

        [Tooltip("The mode of fire for the weapon.")]
        [SerializeField]
        protected Firemode m_FireMode = Firemode.FullyAutomatic;

        /// <summary>
        /// Rounds for each Fire call. Each round takes one from the clip and gets its own raycast
        /// or projectile, but the fire effects play once per call.
        /// </summary>
        [Tooltip("The number of rounds to fire in a single shot.")]
        [SerializeField]
        protected int m_FireCount = 1;
        public int FireCount => m_FireCount;
        
        /// <summary>
        /// Upper limit on the Fire calls scheduled by one Burst use. Fewer are scheduled when the
        /// clip cannot cover them.
        /// </summary>
        [Tooltip("If using the Burst FireMode, specifies the number of bursts the weapon can fire.")]
        [SerializeField]
        protected int m_BurstCount = 5;
        public int BurstCount => m_BurstCount;
        
        [Tooltip("If using the Burst FireMode, specifies the delay before the next burst can occur.")]
        [SerializeField]
        protected float m_BurstDelay = 0.25f;
        public float BurstDelay => m_BurstDelay;
        
        /// <summary>
        /// FireDirection divides this by 360 to get the largest sideways offset added to the aim
        /// vector, so 36 allows up to 0.1.
        /// </summary>
        [Tooltip("The random spread of the bullets once they are fired.")]
        [Range(0,360)]
        [SerializeField]
        protected float m_Spread = 0.01f;
        public float Spread => m_Spread;
         
        [Tooltip("Should the weapon fire in the LookSource direction? If false the weapon will be fired in the direction of the weapon.")]
        [SerializeField]
        protected bool m_FireInLookSourceDirection = true;
        public bool FireInLookSourceDirection => m_FireInLookSourceDirection;

        [Tooltip("The magnitude of the projectile velocity when fired. The direction is determined by the fire direction.")]
        [SerializeField]
        protected float m_ProjectileFireVelocityMagnitude = 10;
        public float ProjectileFireVelocityMagnitude => m_ProjectileFireVelocityMagnitude;

        [Tooltip("The amount of time after the object has been fired to change the layer.")]
        [SerializeField]
        protected float m_LayerChangeDelay = 0.1f;
        public float LayerChangeDelay => m_LayerChangeDelay;

        [Tooltip("The amount of time after another item has been used that the projectile should be enabled again.")]
        [SerializeField]
        protected float m_ProjectileEnableDelayAfterOtherUse = 0.4f;

        /// <summary>
        /// HitscanFire multiplies this by the strength it is given to get the ray length.
        /// </summary>
        [Tooltip("The maximum distance in which the hitscan fire can reach.")]
        [SerializeField]
        protected float m_HitscanFireRange = float.MaxValue;
        public float HitscanFireRange => m_HitscanFireRange;

        /// <summary>
        /// Above zero, each round's raycast waits this many real-time seconds in a coroutine,
        /// whatever Time.timeScale is. Register stops those coroutines when the weapon loses its
        /// owner.
        /// </summary>
        [Tooltip("The delay until the hitscan is performed after being fired. Set to 0 to fire immediately.")]
        [SerializeField]
        protected float m_HitscanFireDelay;
        public float HitscanFireDelay => m_HitscanFireDelay;

        [Tooltip("The maximum number of objects the hitscan cast can collide with.")]
        [SerializeField]
        protected int m_MaxHitscanCollisionCount = 15;

        /// <summary>
        /// The default mask sets the bits for layer indices 0 and 27. The hitscan raycast, the
        /// projectile's Initialize call and the look-source linecast all use it.
        /// </summary>
        [Tooltip("A LayerMask of the layers that can be hit when fired at.")]
        [SerializeField]
        protected LayerMask m_ImpactLayers = (1 << 0) + (1 << 27);
        public LayerMask ImpactLayers => m_ImpactLayers;

        [Tooltip("Specifies if the hitscan can detect triggers.")]
        [SerializeField]
        protected QueryTriggerInteraction m_HitscanTriggerInteraction = QueryTriggerInteraction.Ignore;
        public QueryTriggerInteraction HitscanTriggerInteraction => m_HitscanTriggerInteraction;

        [Tooltip("The amount of damage to apply to the hit object.")]
        [SerializeField]
        protected float m_DamageAmount = 10f;
        public float DamageAmount => m_DamageAmount;

        [Tooltip("The amount of force to apply to the hit object.")]
        [SerializeField]
        protected float m_ImpactForce = 2;
        public float ImpactForce => m_ImpactForce;

        [Tooltip("The number of frames to add the impact force to.")]
        [SerializeField]
        protected int m_ImpactForceFrames = 15;
        public int ImpactForceFrames => m_ImpactForceFrames;

        [Tooltip("The number of rounds in the clip.")]
        [SerializeField]
        protected int m_ClipSize = 50;
        public int ClipSize => m_ClipSize;

        [Tooltip("Can the camera zoom during a reload?")]
        [SerializeField]
        protected bool m_ReloadCanCameraZoom = true;
        public bool ReloadCanCameraZoom => m_ReloadCanCameraZoom;

        [Tooltip("The percent of the recoil to accumulate to the camera's rest value.")]
        [Range(0f, 1f)]
        [SerializeField]
        protected float m_CameraRecoilAccumulation = 0f;
        public float CameraRecoilAccumulation => m_CameraRecoilAccumulation;

        [Tooltip("Is the recoil force localized to the direct parent?")]
        [SerializeField]
        protected bool m_LocalizeRecoilForce = false;
        public bool LocalizeRecoilForce => m_LocalizeRecoilForce;

        [Tooltip("A reference to the muzzle flash object or prefab.")]
        [SerializeField]
        protected MuzzleFlash m_MuzzleFlash;
        public MuzzleFlash MuzzleFlash => m_MuzzleFlash;

        [Tooltip("A reference to the shell prefab.")]
        [SerializeField]
        protected GameObject m_Shell;
        public GameObject Shell => m_Shell;

        [Tooltip("Eject the shell after the specified delay.")]
        [SerializeField]
        protected float m_ShellEjectDelay;
        public float ShellEjectDelay => m_ShellEjectDelay;

        [Tooltip("A reference to the smoke prefab.")]
        [SerializeField]
        protected GameObject m_Smoke;
        public GameObject Smoke => m_Smoke;

        [Tooltip("Spawn the smoke after the specified delay.")]
        [SerializeField]
        protected float m_SmokeSpawnDelay;
        public float SmokeSpawnDelay => m_SmokeSpawnDelay;
        
        [Tooltip("Optionally specify a tracer that should should appear when the hitscan weapon is fired.")]
        [SerializeField]
        protected GameObject m_Tracer;
        public GameObject Tracer => m_Tracer;

        [Tooltip("Spawn the tracer after the specified delay.")]
        [SerializeField]
        protected float m_TracerSpawnDelay;
        public float TracerSpawnDelay => m_TracerSpawnDelay;

        // The tracer properties.
        [Tooltip("The length of the tracer if no target is hit.")]
        [SerializeField]
        protected float m_TracerDefaultLength = 100;
        public float TracerDefaultLength => m_TracerDefaultLength;

        [Tooltip("Disable the tracer after the specified delay.")]
        [SerializeField]
        protected float m_TracerDuration = 0.5f;

        [Tooltip("The tracers line renderer size when shown.")]
        [SerializeField]
        protected float m_TracerSize = 0.025f;

        [Tooltip("Should the camera's scope camera be disabled when the character isn't aiming?")]
        [SerializeField]
        protected bool m_DisableScopeCameraOnNoAim;
        public bool DisableScopeCameraOnNoAim => m_DisableScopeCameraOnNoAim;

        protected bool m_IsFirstPerson = true;
        protected Transform m_Transform;

        [SerializeField]
        protected string m_WeaponName = "New Weapon";
        public string WeaponName => m_WeaponName;

        [SerializeField]
        protected float m_FireRate = 0.75f;
        public float FireRate => m_FireRate;

        /// <summary>
        /// Per-axis ranges for the random camera punch in ApplyFireEffects. Each component is drawn
        /// on its own between its min and max.
        /// </summary>
        [SerializeField]
        protected Vector3 m_MaxRecoilForce;
        [SerializeField]
        protected Vector3 m_MinRecoilForce;

        [SerializeField]
        protected bool m_UseSimpleRecoil;
        [SerializeField]
        protected float m_MaxSimpleRecoilForce = 1f;
        [SerializeField]
        protected float m_MinSimpleRecoilForce = 0.1f;

        public int MaxAmmo => m_MaxAmmo;

        /// <summary>
        /// Reserve ammo outside the clip. int.MaxValue is used for an unlimited supply.
        /// </summary>
        protected int m_RemainingAmmo = int.MaxValue;
        /// <summary>
        /// Rounds loaded in the clip. CanUseItem refuses to fire at zero or below.
        /// </summary>
        protected int m_RemainingClipAmmo;
        
        /// <summary>
        /// On a non-server instance owned by the local client, an assignment is forwarded to the
        /// server through UpdateRemainingAmmoRpc, so the server's reserve follows the owner's.
        /// Anywhere else, an assignment changes only the local copy.
        /// </summary>
        public int RemainingAmmo
        {
            get => m_RemainingAmmo;
            set
            {
                m_RemainingAmmo = value;
                if (!IsServer && m_OwnerClientID == NetworkManager.LocalClientId)
                {
                    UpdateRemainingAmmoRpc(m_RemainingAmmo);
                }
                
            }
        }

        /// <summary>
        /// Runs on the server and writes the owner's reserve count, with no check of the sender,
        /// then logs it. The NetworkManager test drops calls that arrive after networking has
        /// stopped.
        /// </summary>
        [Rpc(SendTo.Server)]
        private void UpdateRemainingAmmoRpc(int amount)
        {
            if (!NetworkManager || !NetworkManager.IsListening)
            {
                return;
            }

            m_RemainingAmmo = amount;

            OnScreenDebug.Log($"UpdateRemainingAmmoRpc: {amount}");
        }


        public bool AutoReload => m_AutoReload;
        public GameObject GameObject => m_GameObject;
        protected bool m_IsReloading;
        public bool IsAiming { get => m_IsAiming; set => m_IsAiming = value; }
        protected bool m_IsAiming;
        protected bool m_Initialized;
        public GameObject OwnerGameObject => m_Owner;
        /// <summary>
        /// Setting the locomotion also takes its CameraController as the look source. Setting it to
        /// null clears the look source.
        /// </summary>
        public ICharacterLocomotion CharacterLocomotion { 
            get=>m_CharacterLocomotion; 
            set { 
                m_CharacterLocomotion = value; 
                if (m_CharacterLocomotion != null ){ 
                    m_CameraController = m_CharacterLocomotion.CameraController;
                    return;
                }
                m_CameraController = null;
            }
        }
        /// <summary>
        /// Replaces the look source without touching CharacterLocomotion, since the two share only
        /// the m_CameraController field.
        /// </summary>
        public CameraController LookSource { get => m_CameraController; set => m_CameraController = value; }
        

        /// <summary>
        /// The NetworkObject has been spawned.
        /// </summary>
        public override void OnNetworkSpawn()
        {
            // Server and clients both initialize on spawn. The guard inside Initialize makes any
            // later explicit call do nothing.
            Initialize();
        }

        /// <summary>
        /// Initialize the character with the wield component.
        /// </summary>
        public virtual void Initialize()
        {
            // Ensures caching and the ammo reset happen only once, so a second call cannot refill
            // the clip.
            if (m_Initialized)
            {
                return;
            }

            m_Initialized = true;
            // Lets the first shot go through at once.
            m_NextAllowedUseTime = Time.time;
            m_GameObject = this.gameObject;
            m_Transform = this.transform;

            // Cache
            m_RootGameObject = m_Transform.root.gameObject;
            // The whole hierarchy root is cached. Recoil goes to its rigidbody, and the hitscan
            // and projectile code compare hits against this root to skip the wielder's own
            // colliders.
            m_RootRigidbody = m_RootGameObject.GetComponent<Rigidbody>();

            m_BoardSource = m_RootGameObject.GetComponentInChildren<BoardSource>();
            m_AudioSource = m_GameObject.GetComponentInChildren<AudioSource>();

            // Get all client to server transforms.
            m_ClientToServerTransforms = GetComponentsInChildren<ClientToServerTransform>();
            // Lets Register skip the ownership loops when there are no such transforms.
            m_HasClientToServerTransforms = m_ClientToServerTransforms.Length > 0;

            if (m_UseFirstPersonLayers)
            {
                // Renderers are gathered from the whole root hierarchy, not only from the weapon,
                // and each one's current layer is saved at the same index.
                m_Renderers = m_RootGameObject.GetComponentsInChildren<Renderer>();
                m_OriginalRenderersLayers = new int[m_Renderers.Length];
                for (int i = 0; i < m_Renderers.Length; i++)
                {
                    m_OriginalRenderersLayers[i] = m_Renderers[i].gameObject.layer;
                }
            }
            // Fixed-size buffer: a raycast that meets more colliders than this keeps only as many
            // as fit.
            m_HitscanRaycastHits = new RaycastHit[m_MaxHitscanCollisionCount];

            // If there is a character locomotion component, initialize it.
            m_CharacterLocomotion = GetComponentInParent<ICharacterLocomotion>();

            m_AudioSource = GetComponentInParent<AudioSource>();

            // A limited ammo supply starts with one clip loaded, otherwise the ammo is infinite.
            if (m_MaxAmmo > 0)
            {
                // Example: MaxAmmo 200 and ClipSize 50 leave 150 in reserve. A MaxAmmo below
                // ClipSize gives a negative reserve, which Reload treats as empty and sets to
                // zero.
                m_RemainingAmmo = m_MaxAmmo - m_ClipSize;
            }
            else
            {
                m_RemainingAmmo = int.MaxValue;
            }

            // The clip starts full even when MaxAmmo is smaller than ClipSize.
            m_RemainingClipAmmo = m_ClipSize;
        }
        

        /// <summary>
        /// Reload the weapon.
        /// </summary>
        /// <returns>True if the weapon was successfully reloaded.</returns>
        public virtual bool Reload()
        {
            // A full clip needs nothing. Returning false here leaves m_IsReloading unchanged.
            if (m_RemainingClipAmmo >= m_ClipSize) {
                return false;
            }

            // Infinite-ammo weapons top up the reserve on every reload, so the subtraction below
            // never drains them.
            if (m_MaxAmmo <= 0) {
                m_RemainingAmmo = int.MaxValue;
            }

            // An empty or negative reserve is clamped to zero and the reload is refused.
            // CanUseItem calls Reload only when the reserve is above zero.
            if (m_RemainingAmmo <= 0) {
                m_RemainingAmmo = 0;
                m_IsReloading = false;
                return false;
            }

            m_IsReloading = true;
            // Ammo moves into the clip at once, and m_IsReloading blocks firing until ResetReload
            // runs. Example: ClipSize 50, clip 20 and reserve 100 give 30 needed, leaving clip 50
            // and reserve 70.
            var roundsNeeded = m_ClipSize - m_RemainingClipAmmo;

            if (m_RemainingAmmo >= roundsNeeded) {
                m_RemainingAmmo -= roundsNeeded;
                m_RemainingClipAmmo = m_ClipSize;
            } else {
                // Partial refill: with clip 20 and reserve 10, the clip becomes 30 and a limited
                // reserve drops to 0.
                m_RemainingClipAmmo += m_RemainingAmmo;
                if (m_MaxAmmo > 0){
                    m_RemainingAmmo = 0;
                }
            }
            // MonoBehaviour.Invoke counts scaled game time, so the reload length follows
            // Time.timeScale, unlike the real-time hitscan delay.
            Invoke(nameof(ResetReload), m_ReloadDuration);
            PlayAudio(m_ReloadAudioClip);
            return true;
        }


        /// <summary>
        /// Indicates that the reloading is complete.
        /// </summary>
        protected virtual void ResetReload()
        {
            m_IsReloading = false;
        }

        /// <summary>
        /// Indicates that it is safe to use an item again.
        /// </summary>
        private void ResetFire()
        {
        }

        /// <summary>
        /// Plays the specified audio clip.
        /// </summary>
        /// <param name="clip">The audio clip to play.</param>
        private void PlayAudio(AudioClip clip)
        {
            // A missing clip or audio source makes this a silent no-op. PlayOneShot lets the
            // reload sound overlap whatever the source is already playing.
            if (clip == null || m_AudioSource == null) {
                return;
            }
            m_AudioSource.PlayOneShot(clip);
        }

        /// <summary>
        /// The object has been awoken.
        /// </summary>
        protected virtual void Awake()
        {
        }

        /// <summary>
        /// Registers a character with the WieldableObject.
        /// </summary>
        /// <param name="player">The character that is registered to the WieldableObject.</param>
        /// <param name="cameraController">The players CameraController.</param>
        public virtual void Register(GameObject player, CameraController cameraController)
        {
            // A null is being passed into the Register event when the Wieldable Object is being unregistered from the character.
            if (player) {
                // Update and CanUseItem check the owner before any firing happens.
                m_Owner = player;

                // A player without a NetworkObject keeps whatever client id was stored before,
                // including the ulong.MaxValue left by an earlier unregister.
                if (player.TryGetComponent(out NetworkObject networkObject))
                {
                    m_OwnerClientID = networkObject.OwnerClientId;
                }

                m_CharacterLocomotion = player.GetComponent<ICharacterLocomotion>();
                // The camera controller passed in is used here, not the locomotion's own, unlike
                // in the CharacterLocomotion setter.
                m_CameraController = cameraController;

                // Any client to server transforms should have ownershp.
                if (m_HasClientToServerTransforms)
                {
                    for (int i = 0; i < m_ClientToServerTransforms.Length; ++i)
                    {
                        // While a player holds the weapon, every synced transform on it is flagged
                        // as owned.
                        m_ClientToServerTransforms[i].HasOwnership = true;
                    }
                }
            } else {
            // The character is no longer alive. The object can be removed.

                m_OwnerClientID = ulong.MaxValue;
                // Clearing the owner stops Update and CanUseItem. The ulong.MaxValue set above
                // stops clients from sending fire RPCs for this weapon.
                m_Owner = null;
                m_CharacterLocomotion = null;
                m_CameraController = null;
                // Drops the held trigger so that a later owner does not start out firing.
                m_IsFiring = false;
                // Cancels any delayed hitscan rounds still waiting, so none of them lands after
                // the owner is gone.
                StopCoroutine(nameof(HitscanFireDelayed));

                // Any client to server transforms should not have ownershp.
                if (m_HasClientToServerTransforms)
                {
                    for (int i = 0; i < m_ClientToServerTransforms.Length; ++i)
                    {
                        m_ClientToServerTransforms[i].HasOwnership = false;
                    }
                }
            }

            // Subscribers get the locomotion's GameObject, not the player passed in. On unregister
            // this is always null.
            SetOwnerEvent?.Invoke(m_CharacterLocomotion != null ? m_CharacterLocomotion.GameObject : null);
        }

        /// <summary>
        /// Update is called once per frame.
        /// </summary>
        protected virtual void Update()
        {
            // Without an owner, no input is processed.
            if (m_Owner == null) {
                return;
            }

            // Once the trigger is released, the wait for release is over. While the trigger stays
            // held, the flag is kept.
            m_AwaitTriggerRelease &= m_IsFiring;
            // A held trigger keeps the firing window open by stamping the current time.
            if (m_IsFiring && !m_AwaitTriggerRelease) {
                m_LastUseTime = Time.time;
            }
            // TryFire is attempted until m_StopUseAbilityDelay seconds after the last stamp, so a
            // fully automatic weapon keeps trying to fire for that long after release. CanUseItem
            // paces the actual shots.
            if (Time.time < m_LastUseTime + m_StopUseAbilityDelay && m_CharacterLocomotion != null) {
                TryFire();
            }
        }

        /// <summary>
        /// Can the item be used?
        /// </summary>
        /// <returns>True if the item can be used.</returns>
        public virtual bool CanUseItem()
        {
            // The item can't be used without an owner.
            if (!m_Owner)
            {
                return false;
            }

            // Don't allow the weapon if it can't yet be fired.
            if (Time.time < m_NextAllowedUseTime)
            {
                // The cooldown comes from TryFire and m_UseRate.
                return false;
            }

            // Firing is blocked from the start of Reload until ResetReload runs.
            if (m_IsReloading)
            {
                return false;
            }

            // An empty clip starts an automatic reload when reserve remains, but this call still
            // fails. The next shot waits for ResetReload to clear m_IsReloading.
            if (m_RemainingClipAmmo <= 0)
            {
                if (m_AutoReload && m_RemainingAmmo > 0) {
                    Reload();
                }
                
                return false;
            }

            return true;
        }

        /// <summary>
        /// Try to fire the item.
        /// </summary>
        protected virtual void TryFire()
        {
            if (!CanUseItem()) {
                return;
            }

            // The cooldown is set once per use, for a whole burst as well as for a single shot.
            m_NextAllowedUseTime = Time.time + m_UseRate;

            if (m_FireMode == Firemode.Burst) {
                // Shot i of the burst is scheduled at i * BurstDelay. Example: clip 3, FireCount 1
                // and BurstCount 5 schedule shots 0, 1 and 2, then stop at i = 3 because 3 <= 3.
                for (int i = 0; i < m_BurstCount; ++i)
                {
                    // The delayed shots have not fired yet, so the clip must hold each one.
                    if (m_RemainingClipAmmo <= i * m_FireCount) {
                        break;
                    }

                    // Scheduled calls run later through Invoke and do not check CanUseItem again.
                    Invoke(nameof(Fire), i * m_BurstDelay);
                }
            } else {
                Fire();
                // Semi-automatic and single fire take one shot for each pull of the trigger.
                if (m_FireMode != Firemode.FullyAutomatic) {
                    // Negative infinity closes Update's firing window at once, and the await flag
                    // keeps it closed until the trigger is released.
                    m_LastUseTime = float.NegativeInfinity;
                    m_AwaitTriggerRelease = true;
                }
            }
        }

        /// <summary>
        /// Fire the item.
        /// </summary>
        public virtual void Fire()
        {
            // Example: FireCount 8 makes 8 raycasts or projectiles and uses 8 clip rounds, while
            // the effects below play once.
            for (int i = 0; i < m_FireCount; ++i) {

                // Needs MPLocalPlayer.Instance to be set. Each round adds one to its Shots stat on
                // the firing machine.
                MPLocalPlayer.Instance.Stats.Set("Shots", (int)MPLocalPlayer.Instance.Stats.Get("Shots") + 1);
                m_RemainingClipAmmo--;

                // A projectile prefab takes priority over hitscan.
                if (m_Projectile) {
                    ProjectileFire();
                }
                else if (m_HitscanFireDelay > 0f)
                {
                    // Each round starts its own coroutine, and Register stops all of them together
                    // by name.
                    StartCoroutine(nameof(HitscanFireDelayed));
                }
                else
                {
                    HitscanFire();
                }
            }

            // Recoil, camera shake, smoke, flash and sound play once per Fire call, on the
            // instance that fired.
            ApplyFireEffects();
        }

        private IEnumerator HitscanFireDelayed()
        {
            // A real-time wait, so the delay stays the same under a slowed or paused
            // Time.timeScale.
            yield return new WaitForSecondsRealtime(m_HitscanFireDelay);

            HitscanFire(1);
        }

        /// <summary>
        /// Hitscan (non-projectile) fire the item.
        /// </summary>
        /// <param name="strength">The strength of the weapon. 1 indicates full strength.</param>
        protected virtual void HitscanFire(float strength = 1)
        {
            // With no locomotion there is no registered wielder, and the round is not cast.
            if (m_CharacterLocomotion == null) { return; }

            // Firing in the look direction starts the ray at the camera and runs it along the
            // camera's aim instead of from the barrel.
            var firePoint = m_FireInLookSourceDirection ? m_CameraController.transform.position : m_FireLocation.position;
            var fireDirection = FireDirection(m_FireInLookSourceDirection);

            // The server casts directly, and a client sends its aim and ammo counts so the server
            // casts instead. A client with no registered owner id sends nothing.
            if (IsServer)
            {
                HitscanFire(strength, firePoint, fireDirection, m_OwnerClientID);
            }
            else if (m_OwnerClientID != ulong.MaxValue)
            {
                HitscanFireServerRpc(strength, firePoint, fireDirection, m_OwnerClientID, m_RemainingAmmo, m_RemainingClipAmmo);
            }
        }

        /// <summary>
        /// Fires hitscan weapon on the server.
        /// </summary>
        /// <param name="strength">The strength the weapon was used at.</param>
        /// <param name="firePoint">The location of the fire point.</param>
        /// <param name="fireDirection">The fired direction.</param>
        /// <param name="clientID">The owner of the fire.</param>
        /// <param name="remainingAmmo">The object RemainingAmmo value.</param>
        /// <param name="remainingClipAmmo">The remaining ammo in the clip.</param>
        /// <param name="serverRpcParams">Who sent the fire; only the weapon's wielder may.</param>
        [ServerRpc(RequireOwnership = false)]
        private void HitscanFireServerRpc(float strength, Vector3 firePoint, Vector3 fireDirection, ulong clientID, int remainingAmmo, int remainingClipAmmo, ServerRpcParams serverRpcParams = default)
        {
            // Rejects calls from any client other than the stored owner, calls whose claimed id
            // differs, and calls that arrive after networking has stopped.
            if (!NetworkManager || !NetworkManager.IsListening || serverRpcParams.Receive.SenderClientId != m_OwnerClientID || clientID != m_OwnerClientID)
            {
                return;
            }

            // Synchronize the remaining ammo before firing.
            m_RemainingAmmo = remainingAmmo;
            m_RemainingClipAmmo = remainingClipAmmo;

            HitscanFire(strength, firePoint, fireDirection, clientID);
        }

        /// <summary>
        /// Hitscan (non-projectile) fire the item.
        /// </summary>
        /// <param name="strength">The strength of the weapon. 1 indicates full strength.</param>
        /// <param name="firePoint">The location of the fire point.</param>
        /// <param name="fireDirection">The fired direction.</param>
        /// <param name="clientID">The owner of the fire.</param>
        private void HitscanFire(float strength, Vector3 firePoint, Vector3 fireDirection, ulong clientID)
        {
            // The server keeps a per-player shot stat on the wielder's GameObject. The step is
            // skipped when that component is absent.
            if (m_CharacterLocomotion.GameObject.TryGetComponent(out MPPlayerStats mPPlayerStats)) {
                mPPlayerStats.Set("Shots", (int)mPPlayerStats.Get("Shots") + 1);
            }

            // Perform the cast after the server has updated its state since the attachments may have changed.
            Physics.RaycastNonAlloc(new Ray(firePoint, fireDirection), m_HitscanRaycastHits,
                                    m_HitscanFireRange * strength, m_ImpactLayers.value, m_HitscanTriggerInteraction);

            // RaycastNonAlloc returns hits in no particular order, so the loop finds the closest
            // one itself.
            bool hasHit = false;
            var closestHit = new RaycastHit() { distance = Mathf.Infinity };
            for (int i = 0; i < m_HitscanRaycastHits.Length; ++i) {
                var hit = m_HitscanRaycastHits[i];
                // Unfilled buffer slots have no transform. They stay empty because the buffer is
                // cleared after every shot.
                if (hit.transform == null) {
                    continue;
                }

                var hitGameObject = hit.transform.gameObject;
                // Any collider under the weapon's own hierarchy root is skipped, so the wielder
                // cannot hit itself.
                if (hitGameObject == m_GameObject || hitGameObject.transform.root == m_GameObject.transform.root) {

                    OnScreenDebug.Log("Hit self");
                    continue;
                }
                if (hit.distance < closestHit.distance) {
                    closestHit = hit;
                    hasHit = true;
                }
            }
            // Clear the array because the hits were stored in an array that was preallocated to the max hit count.
            System.Array.Clear(m_HitscanRaycastHits, 0, m_HitscanRaycastHits.Length);

            // On a hit, the tracer runs to the hit point. On a miss, it runs TracerDefaultLength
            // along the tracer location's forward, for example 100 units ahead.
            if (hasHit) {
                // At zero or below, damage and impact force are both skipped but the tracer still
                // shows. A non-damageable, non-kinematic rigidbody gets ImpactForce * strength
                // along the fire direction, so 2 * 1 = 2.
                if (m_DamageAmount > 0) {
                    // The hit collider's own object is checked first, then its whole root
                    // hierarchy. A hit on one collider can therefore damage a component found
                    // elsewhere in the same hierarchy.
                    IDamageableObject damageableObject = closestHit.transform.gameObject.GetComponent<IDamageableObject>();
                    if (damageableObject == null) {
                        damageableObject = closestHit.transform.root.gameObject.GetComponentInChildren<IDamageableObject>();
                    }

                    // The collider object could have a DamageableObject.
                    if (damageableObject != null) {
                        // The object is damageable.

                        // Perform the hitscan after the damage has been adjusted.
                        IDamageableObject.DamageInfo damageInfo = new IDamageableObject.DamageInfo(
                           clientID, 
                           m_DamageAmount,
                           closestHit.point,
                           Vector3.one,
                           m_Owner,
                           this
                        );
                        damageableObject.Damage(damageInfo);
                    } else if (m_ImpactForce > 0 && closestHit.rigidbody != null && !closestHit.rigidbody.isKinematic) {
                        // Apply the impact force if the hit object is not damageable.
                        closestHit.rigidbody.AddForceAtPosition(m_ImpactForce * strength * fireDirection, closestHit.point);
                    }
                }

                if (m_Tracer != null) {
                    // Sent from the server to every client, so each client draws the tracer toward
                    // the hit point.
                    ShowTracerClientRpc(closestHit.point);
                }
            } else if (m_Tracer != null) {
                // If a hit wasn't detected still use the tracer.
                ShowTracerClientRpc(m_TracerLocation.position + m_TracerLocation.forward * m_TracerDefaultLength);
            }
        }

        /// <summary>
        /// Shows the tracer on the clients.
        /// </summary>
        /// <param name="hitPoint">The point the tracer should move towards.</param>
        [ClientRpc]
        private void ShowTracerClientRpc(Vector3 hitPoint)
        {
            // Drops the call after networking has stopped. The tracer is a local, non-networked
            // object on each client.
            if (!NetworkManager || !NetworkManager.IsListening)
            {
                return;
            }

            ShowTracer(hitPoint);
        }

        /// <summary>
        /// Create a projectile that will move towards the hit location.
        /// </summary>
        /// <param name="strength">The strength of the weapon. 1 indicates full strength.</param>
        private void ProjectileFire(float strength = 1)
        {
            // Without a registered wielder, the round is not fired.
            if (m_CharacterLocomotion == null) { return; }

            var firePoint = m_FireLocation.position;
            var fireDirection = FireDirection(m_FireInLookSourceDirection);

            if (m_FireInLookSourceDirection)
            {
                // Example: with m_LookSensitivity 0.5, an aim 70 degrees off the barrel gives
                // about 0.34, so the weapon's own forward is used. Because of the absolute value,
                // a direction opposite the barrel scores the same as one along it.
                float sensitivity = Mathf.Abs(Vector3.Dot(m_FireLocation.forward, fireDirection));
                if (sensitivity < m_LookSensitivity)
                {
                    OnScreenDebug.LogWarning($"FireDirection out of range: {sensitivity} < {m_LookSensitivity}");
                    // The fallback draws a new random spread around the barrel forward.
                    fireDirection = FireDirection(false);
                }
            }

            // The server or host spawns directly. A client forwards its aim and ammo counts when
            // it has a registered owner id.
            if (IsServer || IsHost)
            {
                ProjectileFire(strength, firePoint, fireDirection, m_OwnerClientID);
            }
            else if (m_OwnerClientID != ulong.MaxValue)
            {
                ProjectileFireServerRpc(strength, firePoint, fireDirection, m_OwnerClientID, m_RemainingAmmo, m_RemainingClipAmmo);
            }
        }

        [ServerRpc(RequireOwnership = false)]
        private void ProjectileFireServerRpc(float strength, Vector3 firePoint, Vector3 fireDirection, ulong clientID, int remainingAmmo, int remainingClipAmmo, ServerRpcParams serverRpcParams = default)
        {
            // Same owner and networking checks as HitscanFireServerRpc.
            if (!NetworkManager || !NetworkManager.IsListening || serverRpcParams.Receive.SenderClientId != m_OwnerClientID || clientID != m_OwnerClientID)
            {
                return;
            }
            if (NetworkManager.IsServer || NetworkManager.IsHost)
            {
                // Synchronize the remaining ammo before firing.
                m_RemainingAmmo = remainingAmmo;
                m_RemainingClipAmmo = remainingClipAmmo;

                ProjectileFire(strength, firePoint, fireDirection, clientID);
            }
        }

        /// <summary>
        /// Create a projectile that will move towards the hit location.
        /// </summary>
        /// <param name="strength">The strength of the weapon. 1 indicates full strength.</param>
        /// <param name="firePoint">The location of the fire point.</param>
        /// <param name="fireDirection">The fired direction.</param>
        /// <param name="clientID">The owner of the fire.</param>
        private void ProjectileFire(float strength, Vector3 firePoint, Vector3 fireDirection, ulong clientID)
        {
            OnScreenDebug.Log($"[{clientID}] ProjectileFire");
            // The fire point passed in is replaced, so the spawn position comes from the weapon as
            // the server sees it.
            firePoint = m_FireLocation.position;
            var rotation = Quaternion.LookRotation(fireDirection);
            var inheritFireDistance = false;
            // Example: magnitude 10 along +Z with the root rigidbody moving at (0, 0, 5) gives (0,
            // 0, 15). With no root rigidbody, or with inheritance off, only the fire velocity is
            // used.
            var velocityChange = (fireDirection.normalized * m_ProjectileFireVelocityMagnitude)
                                    + (m_AddObjectVelocityToProjectile && m_RootRigidbody ? m_RootRigidbody.linearVelocity : Vector3.zero);

            // Without an existing projectile, a new one is spawned below after the fire point is
            // moved out of nearby geometry.
            if (!m_SpawnedProjectile) {

                // If the fire point is within the safety distance from any collider - move it forward.
                if (m_ProjectileSafetyDistance > 0)
                {
                    // The sphere cast ignores colliders on this weapon's own layer. If the first
                    // thing it meets belongs to the wielder's hierarchy, the fire point jumps the
                    // full safety distance forward, for example 3 units along the fire direction.
                    if (Physics.SphereCast(firePoint, m_ProjectileSafetyRadius, fireDirection, out RaycastHit hit, m_ProjectileSafetyDistance, ~(1 << gameObject.layer), QueryTriggerInteraction.Ignore))
                    {
                        if (hit.transform.root == transform.root)
                        {
                            firePoint += fireDirection * m_ProjectileSafetyDistance;
                        }
                    }
                    else if (Physics.CheckSphere(firePoint, m_ProjectileSafetyRadius, ~(1 << gameObject.layer), QueryTriggerInteraction.Ignore))
                    {
                        // SphereCast misses colliders that already overlap the starting sphere, so
                        // this overlap test catches them and moves the point forward the same way,
                        // whatever they belong to.
                        firePoint += fireDirection * m_ProjectileSafetyDistance;
                    }
                }

                // Marks that a new projectile should be spawned on the server below.
                inheritFireDistance = true;
            } else {
                // The projectile has already been spawned. Move it towards the look direction here.
                if (m_FireInLookSourceDirection && Physics.Linecast(m_CameraController.transform.position, m_SpawnedProjectile.transform.position, out RaycastHit hit, m_ImpactLayers, QueryTriggerInteraction.Ignore)){
                    
                    // The linecast from the camera to the existing projectile snaps it to the
                    // first obstruction, unless that obstruction belongs to the wielder's
                    // hierarchy.
                    bool hasHit = true;
                    if (hit.transform.root == transform.root)
                    {
                        hasHit = false;
                    }

                    if (hasHit)
                    {
                        m_SpawnedProjectile.transform.position = hit.point;
                    }
                }

                // Parent projectile to the world.
                m_SpawnedProjectile.transform.parent = null;
            }

            // The projectile should only be spawned on the server.
            if (inheritFireDistance && NetworkObject && IsServer)
            {
                // Spawned on the server with the client id as owner. The prefab's own rotation is
                // kept, relative to the fire direction.
                GameObject projectile = SpawnUtility.NetworkInstantiate(m_Projectile, firePoint, rotation * m_Projectile.transform.rotation, clientID);
                if (projectile.TryGetComponent(out Projectile projectileScript)) {

                    // Hands the projectile its starting velocity, the layers it can hit and the
                    // firing client's id.
                    projectileScript.Initialize(velocityChange, m_ImpactLayers, clientID);
                }
            }

            // Cleared after every shot, so the next shot takes the spawn path.
            m_SpawnedProjectile = null;            
        }

        /// <summary>
        /// Returns the direction that should be fired at. If the spread is set then the direction will modified within that spread range.
        /// </summary>
        /// <param name="fireInLookSourceDirection">Should the weapon fire in the LookSource direction?</param>
        /// <returns>The direction that the weapon should fire at.</returns>
        private Vector3 FireDirection(bool fireInLookSourceDirection)
        {
            // The base direction is the camera forward or the fire location forward, before
            // spread.
            var fireDirection = fireInLookSourceDirection ? m_CameraController.transform.forward : m_FireLocation.forward;
            if (m_Spread > 0)
            {
                // Example: Spread 36 gives a radius of up to 0.1. The fire location's up vector,
                // turned about the aim by a random whole-number angle from 0 to 359, is scaled by
                // that radius and added, and the result is not renormalized.
                var radius = Random.Range(0f, m_Spread / 360);
                var angle = Random.Range(0, 360);
                fireDirection += Quaternion.AngleAxis(angle, fireDirection) * m_FireLocation.up * radius;
            }
            return fireDirection;
        }

        /// <summary>
        /// The weapon has been fired - apply any effects. This includes the recoil force, muzzle flash, and audio.
        /// </summary>
        private void ApplyFireEffects()
        {
            // Apply a recoil force.
            if (m_FireForce > 0 && m_RootRigidbody != null) {
                // An impulse against the barrel's forward at the fire location, scaled by 100, so
                // a FireForce of 0.5 gives 50.
                m_RootRigidbody.AddForceAtPosition(-m_FireLocation.forward * (m_FireForce * 100), m_FireLocation.position, ForceMode.Impulse);
            }

            // Shake the camera to simulate recoil.
            if (m_Owner && m_CameraController != null)
            {
                // Each axis is drawn on its own; with equal min and max, that axis gets a fixed
                // punch. Only an instance with an owner and a look source shakes its camera.
                var x = Random.Range(m_MinRecoilForce.x, m_MaxRecoilForce.x);
                var y = Random.Range(m_MinRecoilForce.y, m_MaxRecoilForce.y);
                var z = Random.Range(m_MinRecoilForce.z, m_MaxRecoilForce.z);
                var punchForce = new Vector3(x, y, z);

                m_CameraController.ApplyShake(punchForce, -punchForce, 0.1f, 60f);
            }

            // Apply smoke.
            if (m_Smoke != null) {
                SpawnSmoke();
            }

            // Apply a muzzle flash.
            if (m_MuzzleFlash != null) {
                m_MuzzleFlash.Show();
            }

            // Play any audio.
            if (m_UseAudioClips != null && m_UseAudioClips.Length > 0) {
                // A random clip replaces the source's current clip. Play restarts the source, so a
                // rapid shot cuts off the previous shot's sound, unlike the PlayOneShot used for
                // reloads.
                var index = Random.Range(0, m_UseAudioClips.Length);
                m_AudioSource.clip = m_UseAudioClips[index];
                m_AudioSource.Play();
            }
        }


        /// <summary>
        /// Instantiates the tracer and sends it towards the hit point, regardless of whether we are the server or a client.
        /// </summary>
        /// <param name="hitPoint">the point where the shooter object has hit a surface</param>
        private void ShowTracer(Vector3 hitPoint)
        {
            // Plain Instantiate, so each machine creates its own tracer without network spawning.
            var tracer = Instantiate(m_Tracer, m_TracerLocation.position, TracerLocation.rotation);

            if (tracer.TryGetComponent(out Tracer tracerComponent))
            {
                // A tracer without a Tracer component is instantiated but gets no target.
                tracerComponent.Initialize(hitPoint);
            }
        }
        /// <summary>
        /// Spawns a smoke object.
        /// </summary>
        private void SpawnSmoke()
        {
            var smoke = Instantiate(m_Smoke, m_SmokeLocation.position, m_SmokeLocation.rotation);
            if (smoke != null) {
                var smokeSystems = smoke.GetComponentsInChildren<ParticleSystem>();
                var longestStartDuration = 0f;
                for (int i = 0; i < smokeSystems.Length; ++i) {
                    // Particle systems can be overidden by scripts so ensure the system is playing.
                    smokeSystems[i].Play();
                    var startDuration = 0f;
                    // Each system's start lifetime is read at the start of its curve, and the
                    // longest decides when the smoke object is destroyed. Example: lifetimes of
                    // 1.2 and 2.0 destroy it after 2.0 seconds, and with no particle systems it is
                    // destroyed at once.
                    if ((startDuration = smokeSystems[i].main.startLifetime.Evaluate(0)) > longestStartDuration) {
                        longestStartDuration = startDuration;
                    }
                }
                Destroy(smoke, longestStartDuration);
            }
        }
    }
}
