using UnityEngine;
using NaughtyAttributes;
using TMPro;
using Autohand;
using UnityEngine.Events;

/// <summary>
/// Teleport portal with a configurable destination, optional destination and covering
/// labels, optional billboarding towards the camera, particles, inner mesh, base and
/// glass, and an optional teleport sound. Public toggles let other scripts turn
/// individual visual elements on or off at runtime.
/// </summary>
public class VXRLTelePortal : TelePortalBase
{
    [SerializeField, Header("User Settings")] bool useDefaultDestination;
    /// <summary>
    /// Also used when useDefaultDestination is off but this is unassigned; GetTeleportDestination
    /// then falls back to defaultDestination.
    /// </summary>
    [SerializeField, HideIf(nameof(useDefaultDestination)), Label("    Custom Destination")] Transform customDestination;
    [SerializeField] bool showDestinationUI;
    [SerializeField, ShowIf(nameof(showDestinationUI)), Label("    Destination Text")] string destinationText;
    /// <summary>
    /// When non-empty, the label is translated from this key and destinationText is ignored.
    /// </summary>
    [SerializeField, ShowIf(nameof(showDestinationUI)), Label("    Destination Key")] string destinationKey;
    [SerializeField] bool showCoveringUI;
    [SerializeField, ShowIf(nameof(showCoveringUI)), Label("    Covering Text")] string coveringText;
    /// <summary>
    /// When non-empty, the label is translated from this key and coveringText is ignored.
    /// </summary>
    [SerializeField, ShowIf(nameof(showCoveringUI)), Label("    Covering Key")] string coveringKey;
    [SerializeField] bool billboardTowardsCamera;
    [SerializeField] bool canRaycastTPIntoPortal;
    [SerializeField] bool showParticles;
    [SerializeField] bool showInnerMesh;
    [SerializeField, ShowIf(nameof(showInnerMesh)), Label("    Use Default Material")] bool useDefaultMaterial;
    [SerializeField, HideIf(nameof(useDefaultMaterial)), Label("        Custom Material")] Material customMaterial;
    [SerializeField] bool showBase;
    [SerializeField, ShowIf(nameof(showBase)), Label("    Show Glass Around Base")] bool showGlass;
    [SerializeField, Label("Teleport Sound (Can be null)")] AudioClip teleportSound;

    [Header("Internal References"), SerializeField] bool showInternalReferences;
    [SerializeField, ShowIf(nameof(showInternalReferences))] Material defaultMaterial;
    [SerializeField, ShowIf(nameof(showInternalReferences))] BoxCollider raycastTPCollider;
    [SerializeField, ShowIf(nameof(showInternalReferences))] MeshRenderer innerMesh;
    [SerializeField, ShowIf(nameof(showInternalReferences))] Transform borderParticle;
    [SerializeField, ShowIf(nameof(showInternalReferences))] GameObject basePodium;
    [SerializeField, ShowIf(nameof(showInternalReferences))] GameObject glassAroundBase;
    [SerializeField, ShowIf(nameof(showInternalReferences))] Billboard billboard;
    [SerializeField, ShowIf(nameof(showInternalReferences))] AudioSource audioSource;
    [SerializeField, ShowIf(nameof(showInternalReferences))] TextMeshProUGUI destinationUI;
    [SerializeField, ShowIf(nameof(showInternalReferences))] TextMeshProUGUI coveringUI;

    /// <summary>
    /// Visuals are applied before base.Start, since base.Start awaits the player and only its
    /// synchronous part runs before returning.
    /// </summary>
    protected override void Start()
    {
        ManuallyUpdateVisuals();
       
        base.Start();
    }

    #region Visual element toggles

    /// <summary> Enable or disable teleporting through this portal. Also updates the
    /// raycast teleport collider. </summary>
    public void EnablePortal(bool val)
    {
        portalEnabled = val;
        
        
        // The raycast-target collider is live only when the portal is enabled and raycast
        // targeting is allowed; the other setter keeps the same rule.
        raycastTPCollider.enabled = portalEnabled && canRaycastTPIntoPortal;
    }

    /// <summary> Toggle whether the player can also TARGET this portal with the
    /// controller's raycast. </summary>
    public void CanRaycastTPIntoPortal(bool val)
    {
        canRaycastTPIntoPortal = val;
        raycastTPCollider.enabled = portalEnabled && canRaycastTPIntoPortal;
    }

    /// <summary> Toggle the portal's inner mesh. </summary>
    public void ShowInnerMesh(bool val)
    {
        showInnerMesh = val;
        innerMesh.gameObject.SetActive(showInnerMesh);
    }

    /// <summary> Toggle the static podium base the portal sits on. </summary>
    public void ShowBase(bool val)
    {
        showBase = val;
        basePodium.SetActive(showBase);
    }

    /// <summary> Toggle the translucent glass shell around the base. Calling this
    /// also forces base visibility on, since the glass is meaningless without
    /// the podium underneath it. </summary>
    public void ShowGlassAroundBase(bool val)
    {
        showGlass = val;
        glassAroundBase.SetActive(showGlass);
        // Turning the glass off still forces the base on.
        ShowBase(true);
    }

    /// <summary> Swap the inner mesh between the bundled @ref defaultMaterial and
    /// the user-supplied @ref customMaterial. Use after setting a custom material
    /// via @ref SetCustomMaterial to flip back to default for previewing. </summary>
    public void UseDefaultMaterial(bool val)
    {
        useDefaultMaterial = val;
        
        // Assigning .material gives the renderer its own instance rather than changing the shared
        // asset.
        innerMesh.material =  useDefaultMaterial ? defaultMaterial : customMaterial;

    }

    /// <summary> Replace the inner mesh's material with a custom one AND force-swap
    /// the portal to use it. </summary>
    public void SetCustomMaterial(Material mat)
    {
        customMaterial = mat;
        UseDefaultMaterial(false);
    }

    /// <summary> Update the custom destination transform at runtime — useful for
    /// dynamically-spawning portals where the destination isn't known until after
    /// Awake. </summary>
    public void SetCustomDestination(Transform dest)
    {
        customDestination = dest;
    }

    /// <summary> Toggle the particle effect around the portal border. </summary>
    public void ShowParticles(bool val)
    {
        showParticles = val;
        // The particle object's parent is toggled, so siblings under that parent switch together.
        borderParticle.parent.gameObject.SetActive(showParticles);
    }

    /// <summary> Toggle whether the portal billboards towards the camera. </summary>
    public void ShouldBillboardTowardsCamera(bool val)
    {
        billboardTowardsCamera = val;
        this.billboard.enabled = billboardTowardsCamera;
    }

    /// <summary> Toggle the UI label that names the destination. </summary>
    public void ShowDestinationUI(bool val)
    {
        showDestinationUI = val;
        // The parent container is toggled so any label background shows or hides with the text.
        destinationUI.transform.parent.gameObject.SetActive(showDestinationUI);
    }

    /// <summary> Set the destination label without changing the localisation key
    /// — useful when the destination is named dynamically. Forces the UI visible.
    /// Does NOT set the localisation key; if you need translation support, edit
    /// the prefab instead. </summary>
    public void SetDestinationText(string text)
    {
        destinationText = text;
        destinationUI.text = destinationText;
        ShowDestinationUI(true);
    }

    /// <summary> Toggle the covering label. </summary>
    public void ShowCoveringUI(bool val)
    {
        showCoveringUI = val;
        coveringUI.transform.parent.gameObject.SetActive(showCoveringUI);
    }

    /// <summary> Set the covering label without changing the localisation key, and
    /// force the UI visible. Like <see cref="SetDestinationText"/>, this is for
    /// quick text changes — use the prefab fields for full localisation support. </summary>
    public void SetCoveringText(string text)
    {
        coveringText = text;
        coveringUI.text = coveringText;
        ShowCoveringUI(true);
    }

    /// <summary> Replace the teleport SFX at runtime. Set to null to mute the
    /// portal entirely (the AudioSource is still wired but PlayOneShot is skipped
    /// in <see cref="BeforeTeleport"/>). </summary>
    public void SetTeleportSound(AudioClip sound)
    {
        teleportSound = sound;
    }

    /// <summary> Toggle whether held objects get released before the teleport. </summary>
    public void ShouldReleaseHeldObjects(bool val)
    {
        shouldReleaseHeldObjects = val;
    }

    /// <summary> Toggle whether held objects get destroyed (instead of released)
    /// before the teleport. Implies <see cref="shouldReleaseHeldObjects"/> being on;
    /// the setter forces it true when destructive mode is requested. </summary>
    public void ShouldDestroyHeldObjects(bool val)
    {
        shouldDestroyHeldObjects = val;
        // Turning destruction off leaves release as it was.
        if (val) ShouldReleaseHeldObjects(true);
    }
    #endregion

    #region Core behaviour overrides
    protected override Transform GetTeleportDestination()
    {
        // Unity's implicit bool check, so a destroyed or unassigned custom destination falls back
        // to the default.
        if (!useDefaultDestination && customDestination)
            return customDestination;

        return defaultDestination;
    }

    /// <summary> Fire the teleport SFX (when assigned) on top of the base hook. </summary>
    protected override void BeforeTeleport()
    {
        // A null clip skips playback but the base events still fire.
        if (teleportSound != null)
            audioSource.PlayOneShot(teleportSound);
        base.BeforeTeleport();
    }
    #endregion

    #region Heavy Setup
    /// <summary>
    /// Re-applies every toggle-driven visual to the inspector state. Called from
    /// @ref Start and from the inspector button, so the prefab can be previewed
    /// without running the game.
    /// </summary>
    [Button]
    void ManuallyUpdateVisuals()
    {
        raycastTPCollider.enabled = portalEnabled && canRaycastTPIntoPortal;

        innerMesh.gameObject.SetActive(showInnerMesh);
        innerMesh.material =  useDefaultMaterial ? defaultMaterial : customMaterial;

        borderParticle.parent.gameObject.SetActive(showParticles);
        this.billboard.enabled = billboardTowardsCamera;

        basePodium.SetActive(showBase);
        glassAroundBase.SetActive(showGlass);

        destinationUI.transform.parent.gameObject.SetActive(showDestinationUI);
        // An empty key means plain text; otherwise the translation handler fills the label.
        if (string.IsNullOrEmpty(destinationKey))
            destinationUI.text = destinationText;
        else
            VXRLTranslationHandler.Translate(destinationUI, destinationKey);

        coveringUI.transform.parent.gameObject.SetActive(showCoveringUI);
        if (string.IsNullOrEmpty(coveringKey))
            coveringUI.text = coveringText;
        else
            VXRLTranslationHandler.Translate(coveringUI, coveringKey);
    }
    #endregion
}
