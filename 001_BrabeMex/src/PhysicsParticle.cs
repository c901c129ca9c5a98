/*
 * Shows a particle's mass, charge and spin on a tooltip that appears while the object is held and
 * trails it each frame. Start adds and initializes a PhysicsParticleSnap, caches the Grabbable and
 * the renderer's shared material, and hides the tooltip. Initialize runs when called directly or
 * through InitOverrideParticle's database lookup, and it does its work once per instance. It fills
 * the texts, caches the tooltip and main camera transforms, and subscribes to grab and release
 * events. LateUpdate depends on those cached transforms and runs only while isTooltipActive, which
 * a grab sets and the last hand's release clears.
 */
using NaughtyAttributes;
using UnityEngine;

public class PhysicsParticle : MonoBehaviour
{
    #region Attributes

    [Header("Tooltip")]
    [SerializeField] private GameObject tooltip;

    [Header("Mass, Charge, Spin")]
    [SerializeField] private TMPro.TextMeshProUGUI massText;
    [SerializeField] private TMPro.TextMeshProUGUI chargeText;
    [SerializeField] private TMPro.TextMeshProUGUI spinText;

    private Transform tooltipTransform;
    private Transform mainCamTransform;

    private bool isTooltipActive;

    /// <summary>
    /// Filled by Start through AddComponent rather than in the inspector, so it is hidden there.
    /// </summary>
    [HideInInspector] public PhysicsParticleSnap particleSnapComponent;

    /// <summary>
    /// When true, InitOverrideParticle takes this object's data from particleDatabase by
    /// particleIDOverride, and the ShowIf attributes show those two fields in the inspector only in
    /// that case.
    /// </summary>
    public bool particleDataOverride;
    [ShowIf("particleDataOverride")]
    public PhysicsParticleDatabase particleDatabase;
    [ShowIf("particleDataOverride")]
    public ParticleIdentity particleIDOverride;
    /// <summary>
    /// Assigned only by Initialize with non-null data. Until then it is null, and every Get
    /// property below that reads it throws a NullReferenceException.
    /// </summary>
    private PhysicsParticleData particleData;

    /// <summary>
    /// The tooltip sits this far above the object, in world units.
    /// </summary>
    [SerializeField] private float tooltipYOffset = 0.5f;
    /// <summary>
    /// Distance pushed along the camera-to-object direction, which places the tooltip behind the
    /// object as seen from the camera.
    /// </summary>
    [SerializeField] private float tooltipDistance = 0.5f;
    /// <summary>
    /// Scales the per-frame Lerp factor in LateUpdate.
    /// </summary>
    [SerializeField] private float smoothSpeed = 5f;

    private Autohand.Grabbable grabbable;
    public Autohand.Grabbable GetGrabComponent { get => grabbable; }

    #endregion

    #region GetInfo
    public ParticleFamily GetFamily => particleData.family;
    public ParticleIdentity GetParticleID => particleData.particleID;
    public Color GetColor => particleData.particleColor;
    public string GetParticleDisplayName => particleData.displayName;
    public string GetParticleDisplayNameKey => particleData.displayNameKey;
    public string GetParticleDescriptionKey => particleData.descriptionKey;
    /// <summary>
    /// English name for the family; any family not listed yields an empty string.
    /// </summary>
    public string GetFamilyDisplayName
    {
        get
        {
            switch (GetFamily)
            {
                case ParticleFamily.Quarks: return "Quarks";
                case ParticleFamily.Leptons: return "Leptons";
                case ParticleFamily.Gauge_Bosons: return "Gauge Bosons";
                case ParticleFamily.Scalar_Bosons: return "Scalar Bosons";
                default: return "";
            }
        }
    }

    /// <summary>
    /// Localization key counterpart of GetFamilyDisplayName, with the same empty-string fallback.
    /// </summary>
    public string GetFamilyDisplayNameKey
    {
        get
        {
            switch (GetFamily)
            {
                case ParticleFamily.Quarks: return "particle_physics_family_quarks";
                case ParticleFamily.Leptons: return "particle_physics_family_leptons";
                case ParticleFamily.Gauge_Bosons: return "particle_physics_family_gauge_bosons";
                case ParticleFamily.Scalar_Bosons: return "particle_physics_family_scalar_bosons";
                default: return "";
            }
        }
    }

    #endregion

    #region Initialization
    private void Start()
    {
        // The snap component is added at runtime, so every particle gets exactly one from here and
        // is handed this instance.
        particleSnapComponent = gameObject.AddComponent<PhysicsParticleSnap>();
        grabbable = GetComponent<Autohand.Grabbable>();
        particleSnapComponent.Initialize(this);
        originalMaterial = GetComponent<MeshRenderer>().sharedMaterial;

        tooltip.SetActive(false);
    }

    /// <summary>
    /// Does nothing when the override flag is off. A missing database logs an error and leaves the
    /// particle uninitialized.
    /// </summary>
    public void InitOverrideParticle()
    {
        if (particleDataOverride)
        {
            if (particleDatabase == null)
            {
                Debug.LogError("Particle database null on " + name);
                return;
            }

            particleData = particleDatabase.GetParticleByID(particleIDOverride);
            Initialize(particleData);
        }
    }

    #region UI Movement

    private void LateUpdate()
    {
        if (!isTooltipActive)
        {
            return;
        }

        var objectPosition = transform.position;
        var cameraPosition = mainCamTransform.position;

        // Unit vector from the camera to the object, so tooltipDistance is measured in world
        // units.
        Vector3 directionToObject = (objectPosition - cameraPosition).normalized;

        // Example with the default offsets: object at (0,1,2) and camera at (0,1,0) give a
        // direction of (0,0,1) and a target of (0,1.5,2.5).
        Vector3 targetPosition = objectPosition
            + (Vector3.up * tooltipYOffset)
            + (directionToObject * tooltipDistance);

        // With smoothSpeed 5 and a 0.02 s frame, t is 0.1, so the tooltip closes 10% of the
        // remaining gap each frame. Vector3.Lerp clamps t to 1 on long frames.
        tooltipTransform.position = Vector3.Lerp(
            tooltipTransform.position, targetPosition, smoothSpeed * Time.deltaTime
        );
    }

    #endregion

    /// <summary>
    /// Initializes physics values of the particle and subscribes grab event methods to the grabbable object.
    /// </summary>
    /// <param name="data">Particle Data containing information about the physical properties of the particle.</param>
    public void Initialize(PhysicsParticleData data)
    {
        // The guard stops grab handlers from being subscribed twice when the factory reuses a
        // pooled instance. Later calls, even with different data, leave the first data in place.
        if (!isInitialized)
        {
            // With null data the previous particleData and object name are kept.
            if (data != null)
            {
                particleData = data;
                this.name = data.displayName;
            }

            massText.text = data.mass;
            chargeText.text = data.charge;
            spinText.text = data.spin;

            tooltipTransform = tooltip.transform;
            mainCamTransform = Camera.main.transform;

            // Initialize can run before Start, for example right after instantiation, so the
            // Grabbable is fetched here if it is not cached yet.
            if (!grabbable)
            {
                grabbable = GetComponent<Autohand.Grabbable>();
            }
            grabbable.OnGrabEvent += OnGrabParticle;
            grabbable.OnReleaseEvent += OnReleaseParticle;

            tooltip.SetActive(false);

            isInitialized = true;
        }
    }

    #endregion

    #region Particle Methods
    public void Deactivate()
    {
        this.gameObject.SetActive(false);
    }
    #endregion

    #region Event Subscribers

    private bool isInitialized;

    [HideInInspector] public Material originalMaterial;

    private void OnGrabParticle(Autohand.Hand hand, Autohand.Grabbable grabbable)
    {
        isTooltipActive = true;
        tooltip.SetActive(true);
    }

    private void OnReleaseParticle(Autohand.Hand hand, Autohand.Grabbable grabbable)
    {
        // With two hands holding the object, releasing one keeps the tooltip visible.
        if (grabbable.HeldCount() == 0)
        {
            isTooltipActive = false;
            tooltip.SetActive(false);
        }
    }

    #endregion
}
