/*
 * Keeps one scene-wide PlayerRaycastHandler that groups the components behind the left and right,
 * long and short ray visuals, and reports whether any of those rays is currently pointing at
 * something. Awake claims the static Instance and calls Init, which wraps each serialized
 * XRInteractorLineVisual in a RaycastCollection. The IsRaycasting properties then combine the
 * per-ray results of IsRaycastingInternal.
 */
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.XR.Interaction.Toolkit.Interactors;
using UnityEngine.XR.Interaction.Toolkit.Interactors.Casters;
using UnityEngine.XR.Interaction.Toolkit.Interactors.Visuals;

/// <summary>
/// Provides globally accessible player raycast state (UI / interactable).
/// </summary>
public class PlayerRaycastHandler : MonoBehaviour
{
    public class RaycastCollection
    {
        public ActionBasedController XRControllerRef { get; private set; }
        public XRRayInteractor RayInteractor { get; private set; }
        public LineRenderer Line { get; private set; }
        public XRInteractorLineVisual LineVisual { get; private set; }
        public RaycastReticleDistance ReticleDistance { get; private set; }

        /// <summary>
        /// Looks up the sibling components on the line visual's object once. A null line visual
        /// leaves every property null, which IsRaycastingInternal treats as not raycasting.
        /// </summary>
        public RaycastCollection(XRInteractorLineVisual lineVisualRef)
        {
            if (lineVisualRef == null) return;
            XRControllerRef = lineVisualRef.GetComponent<ActionBasedController>();
            RayInteractor = lineVisualRef.GetComponent<XRRayInteractor>();
            Line = lineVisualRef.GetComponent<LineRenderer>();
            LineVisual = lineVisualRef;
            ReticleDistance = lineVisualRef.GetComponent<RaycastReticleDistance>();
        }
    }

    [SerializeField] private XRInteractorLineVisual leftRay;
    [SerializeField] private XRInteractorLineVisual leftRayShort;
    [SerializeField] private XRInteractorLineVisual rightRay;
    [SerializeField] private XRInteractorLineVisual rightRayShort;

    public RaycastCollection LeftRay;
    public RaycastCollection LeftRayShort;
    public RaycastCollection RightRay;
    public RaycastCollection RightRayShort;

    public static PlayerRaycastHandler Instance;

    private bool initialized;

    void Awake()
    {
        // A second handler removes only this component, not its GameObject, and skips Init.
        if (Instance != null && Instance != this)
        {
            Destroy(this);
            return;
        }

        Instance = this;
        Init();
    }

    private void OnDestroy()
    {
        // Cleared only by the instance that holds it, so destroying a duplicate does not drop the
        // live Instance.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void Init()
    {
        // Guarded so repeated calls do not rebuild the collections, which are built from whatever
        // the serialized fields hold at the first call.
        if (initialized) return;
        LeftRay = new RaycastCollection(leftRay);
        LeftRayShort = new RaycastCollection(leftRayShort);
        RightRay = new RaycastCollection(rightRay);
        RightRayShort = new RaycastCollection(rightRayShort);
        initialized = true;
    }

    public bool IsRaycastingLeftLong => IsRaycastingInternal(LeftRay);
    public bool IsRaycastingLeftShort => IsRaycastingInternal(LeftRayShort);
    public bool IsRaycastingRightLong => IsRaycastingInternal(RightRay);
    public bool IsRaycastingRightShort => IsRaycastingInternal(RightRayShort);

    public bool IsRaycastingLeft => IsRaycastingLeftLong || IsRaycastingLeftShort;
    public bool IsRaycastingRight => IsRaycastingRightLong || IsRaycastingRightShort;
    public bool IsRaycasting => IsRaycastingLeft || IsRaycastingRight;

    private static bool IsRaycastingInternal(RaycastCollection ray)
    {
        XRRayInteractor interactor = ray?.RayInteractor;
        if (interactor == null || !interactor.isActiveAndEnabled)
        {
            return false;
        }

        // A valid hit from the interactor counts as raycasting; every out value except validity is
        // discarded.
        if (interactor.TryGetHitInfo(out _, out _, out _, out bool isValidRaycastHit) && isValidRaycastHit)
        {
            return true;
        }

        // Without a valid hit, the ray still counts when its line visual treats a selection as a
        // valid state and the interactor currently holds a selection.
        XRInteractorLineVisual line = ray.LineVisual;
        return line != null && line.treatSelectionAsValidState && interactor.hasSelection;
    }
}
