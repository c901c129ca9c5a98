/*
 * Lets the owning player resize a networked box by dragging its eight corner handles, with each
 * moved face snapped to a grid and held within per-axis size limits. It keeps face lines, a box
 * collider, an optional fill and toggle, color sockets and a timer trigger fitted to the bounds.
 * Bounds live as localMin/localMax in root-local space: the owner derives them each LateUpdate
 * from the held handle's offset since the grab, StreamWrite packs them into a fixed byte payload,
 * and StreamRead applies them on other clients, smoothed. Grab events, a lock message and a
 * per-frame reconcile keep a corner resize and a SelectionBubble grab from running at once.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Autohand;
using NaughtyAttributes;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

[DisallowMultipleComponent]
[DefaultExecutionOrder(10000)]
public class ResizableWireCube : MonoBehaviour, CreatorSpace.SelectionBubble.IPeer
{
    /// <summary>
    /// SingleAxis commits each drag to one axis, chosen once by DetermineSingleResizeAxis.
    /// MultiAxis lets X, Y and Z each switch on independently once the drag along that axis passes
    /// multiAxisActivationDistance.
    /// </summary>
    public enum ResizeMode
    {
        SingleAxis,
        MultiAxis
    }

    /// <summary>
    /// Bit 0 selects the max X side, bit 1 max Y and bit 2 max Z, as GetCornerSides decodes; for
    /// example 6 = 0b110 is MinX_MaxY_MaxZ. Flipping one bit with XOR gives the neighbouring corner
    /// along that axis. Values must stay within 0..7 because they index handlesByCorner and fill
    /// the three corner bits of the network flags byte.
    /// </summary>
    public enum CornerId
    {
        MinX_MinY_MinZ = 0,
        MaxX_MinY_MinZ = 1,
        MinX_MaxY_MinZ = 2,
        MaxX_MaxY_MinZ = 3,
        MinX_MinY_MaxZ = 4,
        MaxX_MinY_MaxZ = 5,
        MinX_MaxY_MaxZ = 6,
        MaxX_MaxY_MaxZ = 7
    }

    /// <summary>
    /// None means no axis has been chosen yet in SingleAxis mode, so a drag moves nothing until
    /// DetermineSingleResizeAxis returns a real axis.
    /// </summary>
    private enum ResizeAxis
    {
        None,
        X,
        Y,
        Z
    }

    private enum CubeFace
    {
        None,
        XMin,
        XMax,
        YMin,
        YMax,
        ZMin,
        ZMax
    }

    /// <summary>
    /// Inspector entry that binds one corner to its grabbable and that handle's own Rigidbody.
    /// ResolveHandles validates every entry, fills in body from the grabbable when it is left
    /// empty, and skips entries that break the rules.
    /// </summary>
    [Serializable]
    public class CornerHandle
    {
        public CornerId corner;

        [Tooltip("The AutoHand Grabbable on this corner handle. The Grabbable and Rigidbody should be on the same GameObject.")]
        public Grabbable grabbable;

        [Tooltip("The Rigidbody belonging specifically to this handle. Do not assign the Rigidbody on the wire cube root.")]
        public Rigidbody body;

        [NonSerialized]
        public Quaternion rootRelativeRotation;
    }

    /// <summary>
    /// Carries the root-local (min, max) corners of the bounds, in that order.
    /// </summary>
    [Serializable]
    public class BoundsChangedEvent : UnityEvent<Vector3, Vector3>
    {
    }

    private class LineColorState
    {
        public LineRenderer lineRenderer;
        public Color startColor;
        public Color endColor;
    }

    /// <summary>
    /// Eight corners. This sizes the handle arrays and the pool of write buffers, and bounds the
    /// corner values accepted from the network.
    /// </summary>
    private const int NetworkedHandleCount = 8;

    /// <summary>
    /// SetInitialBounds turns these into localMin/localMax after raising the size to minimumSize
    /// and capping it with any nonzero maximumSize.
    /// </summary>
    [Header("Initial Bounds")]
    [Tooltip("Starting center of the wire cube in root-local space.")]
    [SerializeField] private Vector3 initialLocalCenter = Vector3.zero;

    [Tooltip("Starting size of the wire cube in root-local space.")]
    [SerializeField] private Vector3 initialLocalSize = Vector3.one;

    /// <summary>
    /// SetSquare draws each face as a closed loop of four points. A null face is skipped, so any
    /// subset of faces can be drawn.
    /// </summary>
    [Header("Face Line Renderers")]
    [Tooltip("Any intentionally missing face may be left empty.")]
    [SerializeField] private LineRenderer xMinFace;
    [SerializeField] private LineRenderer xMaxFace;
    [SerializeField] private LineRenderer yMinFace;
    [SerializeField] private LineRenderer yMaxFace;
    [SerializeField] private LineRenderer zMinFace;
    [SerializeField] private LineRenderer zMaxFace;

    /// <summary>
    /// Refitted to the bounds on every change by SetBoxColliderFromRootLocalGeometry.
    /// ConfigureHandleVolumeCollisionIgnores makes every collider under each handle body ignore it.
    /// </summary>
    [Header("Cube Collider")]
    [Tooltip("The child BoxCollider representing the cube volume. Its Transform should have local position zero, local rotation identity, and local scale one.")]
    [SerializeField] private BoxCollider volumeCollider;

    /// <summary>
    /// TryGetSingleLayer accepts only a mask with exactly one bit set. For any other mask
    /// ApplyResizeInteractionLayer logs a warning and changes no layers.
    /// </summary>
    [Header("Interaction Layer While Resizing")]
    [Tooltip("The single layer assigned to the cube volume collider and the currently grabbed handle hierarchy while resizing. Select exactly one layer. Every changed GameObject returns to its original layer after the handle has fully released.")]
    [FormerlySerializedAs("volumeColliderGrabLayer")]
    [SerializeField] private LayerMask resizeInteractionLayer;

    [Header("Resize Mode")]
    [SerializeField] private ResizeMode resizeMode = ResizeMode.MultiAxis;

    /// <summary>
    /// A resized face moves by whole multiples of this step, measured from its position at grab
    /// time rather than from its current position.
    /// </summary>
    [Header("Grid and Size Limits")]
    [Tooltip("Distance represented by one resize grid step.")]
    [SerializeField, Min(0.0001f)] private float gridSize = 0.25f;

    [Tooltip("Smallest allowed cube size on each local axis.")]
    [SerializeField] private Vector3 minimumSize = new Vector3(0.25f, 0.25f, 0.25f);

    /// <summary>
    /// ApplyMaximumSize and ClampBoundary treat a zero component as having no upper limit on that
    /// axis.
    /// </summary>
    [Tooltip("Largest allowed cube size on each local axis. Set an axis to zero to disable its maximum.")]
    [SerializeField] private Vector3 maximumSize = Vector3.zero;

    /// <summary>
    /// Both values feed DetermineSingleResizeAxis, which picks an axis only once the drag is long
    /// enough and one axis clearly dominates the others.
    /// </summary>
    [Header("Single Axis Settings")]
    [Tooltip("How far the handle must move before the script may lock onto a single resize axis.")]
    [SerializeField, Min(0f)] private float singleAxisLockDistance = 0.05f;

    [Tooltip("The strongest axis must be this many times larger than the second strongest axis before it locks.")]
    [SerializeField, Min(1f)] private float singleAxisDominanceRequired = 1.25f;

    /// <summary>
    /// Once an axis switches on it stays on until ResetActiveAxes runs at release, so moving back
    /// toward the start still resizes along that axis.
    /// </summary>
    [Header("Multi Axis Settings")]
    [Tooltip("Each axis activates after the handle moves this far along that local axis. Once activated, it stays active until release.")]
    [SerializeField, Min(0f)] private float multiAxisActivationDistance = 0.05f;

    /// <summary>
    /// SaveAndDisableOtherHandleGrabbables reads this at grab time; RestoreHandleGrabbableStates
    /// puts back the saved enabled states after the release snap.
    /// </summary>
    [Header("Handle Interaction")]
    [Tooltip("Prevents the other seven handles from being grabbed while one handle is already resizing the cube.")]
    [SerializeField] private bool disableOtherHandlesWhileResizing = true;
    /// <summary>
    /// Entry order does not matter; each entry's corner field decides where it sits. Reset fills
    /// this with eight entries whose corners match their indices.
    /// </summary>
    [SerializeField] private CornerHandle[] cornerHandles = new CornerHandle[NetworkedHandleCount];

    /// <summary>
    /// The three lines run from the grabbed corner to its three neighbouring corners and are shown
    /// only while a resize is in progress, locally or reported by the network.
    /// </summary>
    [Header("Energy Flow Overlays")]
    [Tooltip("Enables the three animated overlay lines extending away from the currently grabbed corner.")]
    [SerializeField] private bool showEnergyFlowOverlays = true;

    [Tooltip("Automatically sets the energy LineRenderers to Texture Mode: Tile.")]
    [SerializeField] private bool forceEnergyTextureModeTile = true;

    [Tooltip("When disabled, all three connected energy edges appear immediately. When enabled, an energy edge appears only after its axis activates.")]
    [SerializeField] private bool showOnlyActiveEnergyAxes = false;

    [Tooltip("Energy overlay extending along the corner's X-connected edge.")]
    [SerializeField] private LineRenderer energyEdgeX;

    [Tooltip("Energy overlay extending along the corner's Y-connected edge.")]
    [SerializeField] private LineRenderer energyEdgeY;

    [Tooltip("Energy overlay extending along the corner's Z-connected edge.")]
    [SerializeField] private LineRenderer energyEdgeZ;

    /// <summary>
    /// Used as an exponential rate in StepRemoteBoundsInterpolation: each frame closes the fraction
    /// 1 - exp(-speed * deltaTime) of the remaining gap.
    /// </summary>
    [Header("Network Smoothing")]
    [Tooltip("How quickly non-owning clients visually approach newly received resize bounds. Higher values reduce visible latency. Set to zero to apply received bounds immediately.")]
    [SerializeField, Min(0f)] private float remoteResizeInterpolationSpeed = 25.0f;

    [Tooltip("When the remote bounds are this close to their received target, they snap exactly to it and stop interpolating.")]
    [SerializeField, Min(0f)] private float remoteResizeSnapTolerance = 0.0005f;

    /// <summary>
    /// Played only by PlayLocalResizeAudio, which requires local ownership and an active handle.
    /// RefreshLocalResizeAudioOwnership mutes and stops this source on non-owners.
    /// </summary>
    [Header("Local Resize Audio")]
    [Tooltip("Optional AudioSource used for local resize-step audio. This source is played only by the client that currently owns and resizes the cube; it is never triggered from StreamRead.")]
    [SerializeField] private AudioSource localResizeAudioSource;

    [Tooltip("Optional one-shot clip played whenever the local player crosses a snapped resize step. When left empty, the AudioSource's own clip is used.")]
    [SerializeField] private AudioClip localResizeStepClip;

    [Tooltip("Minimum unscaled time between local resize sounds. This prevents very small grid sizes from stacking excessive one-shots.")]
    [SerializeField, Min(0f)] private float localResizeAudioMinimumInterval = 0.04f;
    [SerializeField, Range(0f, 1f)] private float localResizeAudioVolume = 1f;

    /// <summary>
    /// UpdateFillTransform scales the fill from its mesh bounds to the cube bounds;
    /// ApplyFillVisibility decides whether it is shown.
    /// </summary>
    [Header("Cube Fill")]
    [Tooltip("Enables the optional shaded fill. When enabled, the assigned fill mesh is fitted to the cube's current bounds on every axis. The networked bounds already drive this expansion on all clients.")]
    [SerializeField] private bool enableFill = true;

    [Tooltip("The shaded cube GameObject. For exact, lowest-cost fitting, make this a direct child of the ResizableWireCube and use a cube mesh. Without fill toggling enabled, this object remains visible while still expanding with the cube.")]
    [SerializeField, ShowIf("enableFill")] private GameObject fillObject;

    [Tooltip("Adds owner-authoritative, network-synchronized visibility toggling for the fill. Toggle ON hides the fill; Toggle OFF shows it. The fill itself can remain enabled without this option.")]
    [FormerlySerializedAs("serializeFillToggle")]
    [SerializeField, ShowIf("enableFill")] private bool enableFillToggle;

    [Tooltip("When enabled, hiding the fill disables the MeshRenderer on the fill object instead of disabling the entire fill GameObject. This option starts disabled so the existing GameObject-toggle behavior remains the default.")]
    [SerializeField, ShowIf("ShowFillToggleSettings")] private bool disableFillMeshRendererInsteadOfObject;

    [Tooltip("The Toggle used to hide or show the cube fill. Its position is kept at the current center of the resizable cube, and its size preserves the prefab's original Toggle-to-cube volume ratio. It should not be controlled by a Layout Group.")]
    [SerializeField, ShowIf("ShowFillToggleSettings")] private UnityEngine.UI.Toggle fillToggle;

    [Tooltip("Local-space offset from the center of the cube's current top face. For example, (0, 1, 0) keeps the Toggle one local unit above the top of the cube as its height changes.")]
    [FormerlySerializedAs("fillToggleLocalPositionOffset")]
    [SerializeField, ShowIf("ShowFillToggleSettings")]
    private Vector3 fillToggleTopLocalOffset = new Vector3(0f, 1f, 0f);

    [Tooltip("Smallest allowed Toggle size relative to the prefab's initial world-space size. A value of 0.5 prevents it from becoming smaller than half its original size.")]
    [SerializeField, Min(0.0001f), ShowIf("ShowFillToggleSettings")] private float fillToggleMinimumScaleMultiplier = 0.5f;

    [Tooltip("Largest allowed Toggle size relative to the prefab's initial world-space size. A value of 2 prevents it from becoming larger than twice its original size.")]
    [SerializeField, Min(0.0001f), ShowIf("ShowFillToggleSettings")] private float fillToggleMaximumScaleMultiplier = 2f;

    [Tooltip("Initial Toggle state before cached/network state is received. The default is ON, which hides the fill.")]
    [SerializeField, ShowIf("ShowFillToggleSettings")] private bool fillToggleStartsOn = true;

    /// <summary>
    /// When enabled, the three socket components below keep their Y/Z offset from the cube center,
    /// and their X position stays at a fixed distance outside one X face.
    /// </summary>
    [Header("Pelvotia Color Sockets")]
    [Tooltip("When enabled, the ColorChangeNode sockets assigned below are kept beside the cube as its bounds change. Set Color and Color remain on the negative-X side; Flow remains on the positive-X side.")]
    [SerializeField] private bool usePelvotiaForColor;

    [Tooltip("Fixed root-local distance between each assigned socket pivot and its corresponding X face. With an unscaled Unity hierarchy, one unit is one meter.")]
    [SerializeField, Min(0f), ShowIf("usePelvotiaForColor")] private float pelvotiaColorSocketEdgeDistance = 1f;

    [Tooltip("The ColorChangeNode Set Color flow-input socket. Its Y/Z offset from the cube center is preserved while its X position follows the negative-X face.")]
    [SerializeField, ShowIf("usePelvotiaForColor")] private Pelvotia.FlowInputSocket pelvotiaSetColorSocket;

    [Tooltip("The ColorChangeNode Flow output socket. Its Y/Z offset from the cube center is preserved while its X position follows the positive-X face.")]
    [SerializeField, ShowIf("usePelvotiaForColor")] private Pelvotia.FlowOutputSocket pelvotiaFlowSocket;

    [Tooltip("The ColorChangeNode Color vector-input socket. Its Y/Z offset from the cube center is preserved while its X position follows the negative-X face.")]
    [SerializeField, ShowIf("usePelvotiaForColor")] private Pelvotia.VectorInputSocket pelvotiaColorSocket;

    /// <summary>
    /// Integrates with CspaceEnableOnGrab on the owner only. All of its owner-side state is reset
    /// when ownership changes.
    /// </summary>
    [Header("Timed Wireframe Visibility")]
    [Tooltip("Enables owner-only integration with CspaceEnableOnGrab. The local owner's wireframe close timer is restarted and paused whenever an accepted corner handle grab begins or the owning player's tagged collider enters the trigger. It remains paused while any handle is held or while that player remains inside, and resumes only after all of those conditions clear. Non-owners do not process this feature.")]
    [SerializeField] private bool enableTimedWireframeVisibility;

    [Tooltip("The existing CspaceEnableOnGrab component that shows the wireframe when the SelectionBubble is grabbed and closes it after its timer.")]
    [SerializeField, ShowIf("enableTimedWireframeVisibility")] private CspaceEnableOnGrab timedWireframeVisibilityController;

    [Tooltip("A Unity UI Image configured as Filled. Its fill amount shows the percentage of the owner-local wireframe close timer remaining. Non-owners display zero.")]
    [SerializeField, ShowIf("enableTimedWireframeVisibility")] private Image timedWireframeTimerCircleOutline;

    [Tooltip("TriggerDelegateObject on the child timer trigger. It is listened to only by the client that currently owns the SelectionBubble. The owning player's first tagged collider entering restarts and pauses the timer; it resumes only after every tracked player collider exits and no corner handle is still held.")]
    [FormerlySerializedAs("timedWireframePauseTrigger")]
    [SerializeField, ShowIf("enableTimedWireframeVisibility")] private TriggerDelegateObject timedWireframeResetTrigger;

    [Tooltip("The BoxCollider on the same reset-trigger object. Its center and size are updated only for the current local owner when cube bounds change. It preserves the initial fixed edge distance from the cube on each axis, rather than scaling that distance proportionally as the cube grows. It is disabled on non-owner clients to avoid unnecessary trigger processing. Keep it aligned with the cube's local axes.")]
    [FormerlySerializedAs("timedWireframePauseTriggerCollider")]
    [SerializeField, ShowIf("enableTimedWireframeVisibility")] private BoxCollider timedWireframeResetTriggerCollider;

    /// <summary>
    /// Raised by local resize steps, by ApplyInitialLayout and ResetRuntimeBounds, by ownership
    /// promotion, and by StreamRead whenever the received target bounds change.
    /// </summary>
    [Header("Events")]
    [Tooltip("Called whenever the snapped local bounds change. This remains a general bounds event and may also be invoked when network bounds arrive. Use the Local Resize Audio fields above for owner-only sound.")]
    [SerializeField] private BoundsChangedEvent onBoundsChanged;

    /// <summary>
    /// Holds only the entries that pass ResolveHandles. Grab events from a handle that was rejected
    /// find no entry, so HandleGrabbed ignores them.
    /// </summary>
    private readonly Dictionary<Grabbable, CornerHandle> handleLookup = new Dictionary<Grabbable, CornerHandle>();
    private readonly CornerHandle[] handlesByCorner = new CornerHandle[NetworkedHandleCount];    private readonly List<Collider> handleColliderBuffer = new List<Collider>(4);
    /// <summary>
    /// Enabled state of each handle grabbable at the moment a grab was accepted.
    /// RestoreHandleGrabbableStates writes these back and clears the map.
    /// </summary>
    private readonly Dictionary<Grabbable, bool> grabbableEnabledBeforeResize = new Dictionary<Grabbable, bool>();
    /// <summary>
    /// Grabbables whose forced release and resnap coroutine is still running.
    /// RequestRejectedHandleRelease uses it so each handle runs at most one such coroutine at a
    /// time.
    /// </summary>
    private readonly HashSet<Grabbable> rejectedHandleResnapsPending = new HashSet<Grabbable>();
    private readonly List<LineColorState> lineColorStates = new List<LineColorState>();
    /// <summary>
    /// Each GameObject moved onto the resize layer, paired with its original layer.
    /// RestoreResizeInteractionLayers empties it, which keeps repeated grabs from stacking changes.
    /// </summary>
    private readonly List<LayerRestoreState> resizeLayerRestoreStates = new List<LayerRestoreState>(NetworkedHandleCount);

    /// <summary>
    /// A value of -1 means no lock message has been accepted yet. Together with
    /// lastReceivedCornerLockRevision it lets the receiver drop lock messages from the same owner
    /// that arrive late or repeat.
    /// </summary>
    private int lastReceivedCornerLockOwnerId = -1;
    private int lastReceivedCornerLockRevision = -1;


    /// <summary>
    /// Pool of payload arrays used in turn by StreamWrite. A published array is not written again
    /// until eight later publishes have passed, while the slot after it serves as scratch space.
    /// </summary>
    private readonly byte[][] networkWritePayloadBuffers = new byte[][]
    {
        new byte[NetworkPayloadByteCount],
        new byte[NetworkPayloadByteCount],
        new byte[NetworkPayloadByteCount],
        new byte[NetworkPayloadByteCount],
        new byte[NetworkPayloadByteCount],
        new byte[NetworkPayloadByteCount],
        new byte[NetworkPayloadByteCount],
        new byte[NetworkPayloadByteCount]
    };

    /// <summary>
    /// A single object[] reused by every StreamWrite call, with the payload placed in slot 0.
    /// </summary>
    private readonly object[] networkWriteEnvelope = new object[1];
    /// <summary>
    /// -1 until the first publish, so the first StreamWrite writes slot 0 and has no earlier
    /// payload to compare against.
    /// </summary>
    private int networkPublishedBufferIndex = -1;
    /// <summary>
    /// True means the toggle is ON, which hides the fill when fill toggling is enabled.
    /// </summary>
    private bool fillToggleState = true;
    /// <summary>
    /// Bounds of the fill mesh from CacheFillMeshBounds. They default to a unit cube at the origin
    /// when no mesh is found.
    /// </summary>
    private Vector3 fillMeshBoundsCenter = Vector3.zero;
    private Vector3 fillMeshBoundsSize = Vector3.one;
    private Vector3 fillToggleReferenceLocalScale = Vector3.one;
    private Vector3 fillToggleReferenceWorldScale = Vector3.one;
    private float fillToggleReferenceLocalVolume = 1f;
    private float fillToggleReferenceWorldVolume = 1f;
    /// <summary>
    /// Current bounds in cube-root local space, from which every visual is derived. The local
    /// resize path keeps each axis length within minimumSize and any nonzero maximumSize, because
    /// only the grabbed corner's side moves and ClampBoundary limits it.
    /// </summary>
    private Vector3 localMin;
    private Vector3 localMax;

    /// <summary>
    /// Non-null only on the owner, between an accepted grab and its release event.
    /// </summary>
    private CornerHandle activeHandle;
    /// <summary>
    /// Root-local position of the grabbed handle at grab time; LateUpdate subtracts it from the
    /// current position to get the drag delta.
    /// </summary>
    private Vector3 dragStartHandleLocalPosition;
    /// <summary>
    /// Bounds at grab time. Snapping and clamping measure from these, so a face jumps to grid
    /// positions relative to where it started.
    /// </summary>
    private Vector3 dragStartMin;
    private Vector3 dragStartMax;
    /// <summary>
    /// Stays None until SingleAxis mode commits to an axis; cleared by ResetActiveAxes.
    /// </summary>
    private ResizeAxis lockedSingleAxis = ResizeAxis.None;
    /// <summary>
    /// Per-axis activation flags. They become the 1/2/4 axis mask sent over the network and used to
    /// choose which energy lines appear.
    /// </summary>
    private bool xAxisActive;
    private bool yAxisActive;
    private bool zAxisActive;
    /// <summary>
    /// Non-null from a handle release until its snap coroutine finishes. While it is set, new grabs
    /// are rejected and the corner lock stays in place.
    /// </summary>
    private Coroutine releaseSnapCoroutine;

    private bool initialized;
    private bool subscribed;
    private bool lineColorsCached;
    /// <summary>
    /// Non-null while RecoverHandleAfterOwnershipLoss is still putting a previously held handle
    /// back on its corner.
    /// </summary>
    private Coroutine ownershipLossSnapCoroutine;
    private CreatorSpace.SelectionBubble selectionBubble;
    private bool peerRegistered;
    private bool ownershipEventsSubscribed;
    /// <summary>
    /// Records which interaction, if any, owns the shared grab right now.
    /// ReconcileMutuallyExclusiveGrabs recomputes it every LateUpdate.
    /// </summary>
    private InteractionLockOwner interactionLockOwner = InteractionLockOwner.None;
    /// <summary>
    /// Set when a resize has finished while the bubble is still held. The corner lock then stays
    /// until the bubble lets go.
    /// </summary>
    private bool cornerLockWaitingForBubbleRelease;
    /// <summary>
    /// Count of local corner workflows in progress. EndLocalCornerInteraction never takes it below
    /// zero.
    /// </summary>
    private int activeCornerInteractionCount;
    /// <summary>
    /// Mirrors whether a BeginExternalGrab call on the bubble has not yet been matched by
    /// EndExternalGrab.
    /// </summary>
    private bool selectionBubbleExternalGrabActive;

    /// <summary>
    /// StreamRead drops any payload whose first byte differs from this value.
    /// </summary>
    private const byte NetworkPayloadVersion = 2;
    /// <summary>
    /// Bits 0 and 1 of the flags byte. Bits 2-4 hold the axis mask and bits 5-7 the corner, which
    /// fills the byte exactly: 7&lt;&lt;5 | 7&lt;&lt;2 | 3 = 255.
    /// </summary>
    private const byte NetworkFlagIsResizing = 1 << 0;
    private const byte NetworkFlagCornerInteractionLocked = 1 << 1;
    private const byte NetworkSettingFlagFillToggleOn = 1 << 0;
    private const int NetworkAxisMaskShift = 2;
    private const int NetworkAxisMaskBits = 7;
    private const int NetworkCornerShift = 5;
    private const int NetworkCornerBits = 7;
    private const int NetworkVector3ByteCount = sizeof(float) * 3;
    private const int NetworkQuaternionByteCount = sizeof(float) * 4;
    private const int NetworkIntByteCount = sizeof(int);
    /// <summary>
    /// Adds up to 115 bytes: three flag bytes, five Vector3 values (60 bytes), three Quaternions
    /// (48 bytes) and one int (4 bytes). StreamRead rejects any shorter payload.
    /// </summary>
    private const int NetworkPayloadByteCount = 1 // version
                                              + 1 // active/corner/axes/lock flags
                                              + 1 // setting flags
                                              + NetworkVector3ByteCount // localMin
                                              + NetworkVector3ByteCount // localMax
                                              + NetworkVector3ByteCount // spawnable local position
                                              + NetworkQuaternionByteCount // spawnable local rotation
                                              + NetworkIntByteCount // bubble recenter revision
                                              + NetworkVector3ByteCount // bubble world position
                                              + NetworkQuaternionByteCount // bubble world rotation
                                              + NetworkVector3ByteCount // spawnable world position
                                              + NetworkQuaternionByteCount; // spawnable world rotation
    /// <summary>
    /// Must equal the number of arrays in networkWritePayloadBuffers, because StreamWrite advances
    /// its index modulo this value.
    /// </summary>
    private const int NetworkWriteBufferCount = 8;
    /// <summary>
    /// The owner's resize state as last read from the network. The energy lines on non-owners are
    /// drawn from these values.
    /// </summary>
    private bool remoteIsResizing;
    private bool remoteCornerInteractionLocked;
    private CornerId remoteActiveCorner = CornerId.MinX_MinY_MinZ;
    private int remoteActiveAxisMask;
    /// <summary>
    /// The latest bounds received from the owner. On non-owners, localMin/localMax approach these
    /// values in StepRemoteBoundsInterpolation.
    /// </summary>
    private Vector3 remoteTargetLocalMin;
    private Vector3 remoteTargetLocalMax;
    private bool remoteBoundsTargetInitialized;
    private bool remoteBoundsInterpolationActive;
    /// <summary>
    /// Increased by every recenter the owner performs and sent in each payload. Non-owners start a
    /// recenter transition when the received value changes.
    /// </summary>
    private int bubbleRecenterRevision;
    private int lastRemoteRecenterRevision;
    private bool remoteRecenterRevisionInitialized;
    /// <summary>
    /// True until the bubble on this client reaches the recenter pose the owner sent;
    /// MaintainRemoteSpawnableWorldPose then applies the final local parent pose.
    /// </summary>
    private bool remoteRecenterPending;
    private Vector3 remoteRecenterBubbleWorldPosition;
    private Quaternion remoteRecenterBubbleWorldRotation;
    private Vector3 remoteRecenterSpawnableLocalPosition;
    private Quaternion remoteRecenterSpawnableLocalRotation;
    /// <summary>
    /// The owner's world pose of the spawnable parent, which non-owners hold while a resize, a
    /// recenter or the stabilization frames are in progress.
    /// </summary>
    private Vector3 remoteStableSpawnableWorldPosition;
    private Quaternion remoteStableSpawnableWorldRotation;
    private bool remoteStableSpawnableWorldPoseValid;
    /// <summary>
    /// Frames left for which a non-owner still holds the spawnable parent at its stable world pose
    /// after a resize or a recenter.
    /// </summary>
    private int remoteReleaseStabilizationFrames;
    private const int RemoteReleaseStabilizationFrameCount = 30;
    /// <summary>
    /// Tolerances for the bubble reaching the recenter target: 0.001 units of position and, in
    /// IsSelectionBubbleAtRemoteRecenterTarget, 0.1 degrees of rotation.
    /// </summary>
    private const float RemoteRecenterPositionTolerance = 0.001f;
    private const float RemoteRecenterRotationTolerance = 0.1f;
    /// <summary>
    /// The root pose at the last redraw. HasCubeWorldPoseChanged compares against it to catch the
    /// hierarchy being moved from outside.
    /// </summary>
    private Vector3 previousCubeWorldPosition;
    private Quaternion previousCubeWorldRotation;
    private Vector3 previousCubeLossyScale;
    private bool cubeWorldPoseInitialized;
    /// <summary>
    /// Unscaled time before which a further resize sound is skipped.
    /// </summary>
    private float nextLocalResizeAudioTime;
    private bool localResizeAudioStateCached;
    /// <summary>
    /// The AudioSource settings captured before ownership changes alter them.
    /// RestoreLocalResizeAudioState puts them back on destroy.
    /// </summary>
    private bool localResizeAudioInitialMute;
    private bool localResizeAudioInitialEnabled;
    private bool localResizeAudioInitialPlayOnAwake;
    private const string CornerInteractionLockMessageKey = "rwc_corner_interaction_lock";
    /// <summary>
    /// Increased on each lock broadcast, so receivers can order messages from the same owner.
    /// </summary>
    private int cornerInteractionLockMessageRevision;
    /// <summary>
    /// The last lock state sent. Unforced broadcasts with the same state are skipped.
    /// </summary>
    private bool lastBroadcastCornerInteractionLockState;
    private bool fillToggleSubscribed;
    /// <summary>
    /// Set while code changes the toggle itself, so HandleFillToggleChanged ignores the resulting
    /// callback instead of treating it as user input.
    /// </summary>
    private bool applyingFillToggleState;
    private bool fillToggleInitialInteractable;
    private bool fillToggleInitialInteractableCached;
    private MeshRenderer fillMeshRenderer;
    private bool fillMeshRendererInitialEnabled;
    private bool fillMeshRendererInitialEnabledCached;
    private bool fillMeshRendererMissingWarningLogged;
    private bool fillToggleScaleReferenceCached;
    /// <summary>
    /// Y/Z offsets of each color socket from the cube center, captured once so that resizing keeps
    /// these offsets.
    /// </summary>
    private Vector2 pelvotiaSetColorCenterOffsetYZ;
    private Vector2 pelvotiaFlowCenterOffsetYZ;
    private Vector2 pelvotiaColorCenterOffsetYZ;
    private bool pelvotiaColorSocketOffsetsCached;
    private bool timedWireframeTriggerSubscribed;
    /// <summary>
    /// True while this component holds a pause request on the wireframe timer.
    /// ReleaseTimedWireframePauseRequest clears it.
    /// </summary>
    private bool timedWireframePauseApplied;
    /// <summary>
    /// Tagged player colliders currently inside the reset trigger. A set, so repeated enter events
    /// for the same collider count once.
    /// </summary>
    private readonly HashSet<Collider> timedWireframeOwnerPlayerCollidersInside = new HashSet<Collider>();
    private readonly List<Collider> invalidTimedWireframeOwnerPlayerColliders = new List<Collider>();
    /// <summary>
    /// The authored gap between the cube and the trigger, on each side of each axis. It stays
    /// constant as the cube is resized.
    /// </summary>
    private Vector3 timedWireframeTriggerEdgePadding = Vector3.zero;
    private Vector3 timedWireframeTriggerCenterOffset = Vector3.zero;
    private bool timedWireframeTriggerGeometryCached;
    private bool timedWireframeTriggerColliderInitialEnabled;
    private bool timedWireframeTriggerColliderInitialEnabledCached;
    /// <summary>
    /// Starts at -1, so the first comparison always counts as a change.
    /// </summary>
    private float lastTimedWireframeTimerFillAmount = -1f;
    private bool timedWireframeOwnerIntegrationActive;
    /// <summary>
    /// Named in the ShowIf attributes below, so those fields appear in the Inspector only when both
    /// fill options are on.
    /// </summary>
    private bool ShowFillToggleSettings()
    {
        return enableFill && enableFillToggle;
    }
    public Vector3 LocalMin { get { return localMin; } }
    public Vector3 LocalMax { get { return localMax; } }
    /// <summary>
    /// Midpoint of the bounds; for example min (-1,0,0) and max (3,2,2) give (1,1,1).
    /// </summary>
    public Vector3 LocalCenter { get { return (localMin + localMax) * 0.5f; } }
    public Vector3 LocalSize { get { return localMax - localMin; } }
    /// <summary>
    /// True only on the owner during an accepted drag; non-owners track resizes through
    /// remoteIsResizing instead.
    /// </summary>
    public bool IsResizing { get { return activeHandle != null; } }

    /// <summary>
    /// Unity's Reset editor callback. It rebuilds eight entries whose corner field equals the array
    /// index, which leaves the grabbables and bodies unassigned.
    /// </summary>
    private void Reset()
    {
        cornerHandles = new CornerHandle[NetworkedHandleCount];

        for (int cornerArrayIndex = 0; cornerArrayIndex < cornerHandles.Length; cornerArrayIndex++)
        {
            cornerHandles[cornerArrayIndex] = new CornerHandle
            {
                corner = (CornerId)cornerArrayIndex
            };
        }
    }

    /// <summary>
    /// Clamps Inspector values into the ranges the runtime math assumes, such as a positive grid
    /// step and a positive initial and minimum size.
    /// </summary>
    private void OnValidate()
    {
        gridSize = Mathf.Max(0.0001f, gridSize);
        singleAxisLockDistance = Mathf.Max(0f, singleAxisLockDistance);
        singleAxisDominanceRequired = Mathf.Max(1f, singleAxisDominanceRequired);
        multiAxisActivationDistance = Mathf.Max(0f, multiAxisActivationDistance);
        initialLocalSize = MakePositive(initialLocalSize, 0.0001f);
        minimumSize = MakePositive(minimumSize, 0.0001f);
        maximumSize.x = Mathf.Max(0f, maximumSize.x);
        maximumSize.y = Mathf.Max(0f, maximumSize.y);
        maximumSize.z = Mathf.Max(0f, maximumSize.z);
        remoteResizeInterpolationSpeed = Mathf.Max(0f, remoteResizeInterpolationSpeed);
        remoteResizeSnapTolerance = Mathf.Max(0f, remoteResizeSnapTolerance);
        localResizeAudioMinimumInterval = Mathf.Max(0f, localResizeAudioMinimumInterval);
        localResizeAudioVolume = Mathf.Clamp01(localResizeAudioVolume);
        fillToggleMinimumScaleMultiplier = Mathf.Max(0.0001f, fillToggleMinimumScaleMultiplier);
        // Raises the maximum to at least the minimum, so the later Mathf.Clamp always gets a valid
        // range.
        fillToggleMaximumScaleMultiplier = Mathf.Max(fillToggleMinimumScaleMultiplier, fillToggleMaximumScaleMultiplier);
        pelvotiaColorSocketEdgeDistance = Mathf.Max(0f, pelvotiaColorSocketEdgeDistance);
    }

    /// <summary>
    /// Initialize is guarded by a flag, so its later call from OnEnable does nothing once this has
    /// run.
    /// </summary>
    private void Awake()
    {
        Initialize();
    }

    /// <summary>
    /// Start, not Awake, looks for the SelectionBubble, so the parent hierarchy is fully set up by
    /// then.
    /// </summary>
    private void Start()
    {
        selectionBubble = GetComponentInParent<CreatorSpace.SelectionBubble>();
        if (selectionBubble == null)
        {
            Debug.LogError("'" + name + "' could not find a SelectionBubble in its parent hierarchy. ResizableWireCube peer networking was not registered.", this);
            // Without a bubble the handles are treated as owned, matching HasLocalOwnership, and
            // no peer or ownership events are set up.
            SetHandleOwnershipState(true);
            return;
        }

        SetHandleOwnershipState(selectionBubble.HasOwnership());
        // Hands the ready callback to the bubble; the event subscription, peer registration and
        // first recenter all wait for that callback.
        CreatorSpace.SelectionBubble.OnBubbleReady(selectionBubble, HandleSelectionBubbleReady);
    }

    /// <summary>
    /// Runs once the bubble is ready. It wires ownership and grab events, syncs handle, audio and
    /// external-grab state to the current ownership, then registers as a peer and recenters the
    /// bubble if this client owns it.
    /// </summary>
    private void HandleSelectionBubbleReady(CreatorSpace.SelectionBubble bubble)
    {
        if (bubble == null)
        {
            return;
        }

        selectionBubble = bubble;
        SubscribeToOwnershipEvents();
        SetHandleOwnershipState(selectionBubble.HasOwnership());
        RefreshLocalResizeAudioOwnership(selectionBubble.HasOwnership());
        RefreshSelectionBubbleExternalGrabState();
        ApplyPendingSelectionBubbleScale();

        // The flag keeps the peer from registering twice if the ready callback fires again. It
        // also gates BroadcastCornerInteractionLock and the owner's early return in StreamRead.
        if (!peerRegistered)
        {
            ((CreatorSpace.SelectionBubble.IPeer)this).RegisterPeer();
            peerRegistered = true;
        }

        RecenterOwnedSelectionBubbleOnCube();
    }

    /// <summary>
    /// Applies a scale queued on the bubble to the spawnable only once, then clears it so later
    /// ready callbacks do not apply it again.
    /// </summary>
    private void ApplyPendingSelectionBubbleScale()
    {
        if (selectionBubble == null || selectionBubble.Spawnable == null || !selectionBubble.NewScale.HasValue)
        {
            return;
        }

        selectionBubble.Spawnable.transform.localScale = selectionBubble.NewScale.Value;
        selectionBubble.NewScale = null;
    }

    private void SubscribeToOwnershipEvents()
    {
        if (ownershipEventsSubscribed || selectionBubble == null)
        {
            return;
        }

        // The flag makes subscribing idempotent. Both grab-start events share one handler and both
        // grab-end events share another.
        selectionBubble.PhotonMineEvent += HandlePhotonMine;
        selectionBubble.PhotonNotMineEvent += HandlePhotonNotMine;
        selectionBubble.GrabbedEvent += HandleSelectionBubbleGrabStarted;
        selectionBubble.AutohandGrabEvent += HandleSelectionBubbleGrabStarted;
        selectionBubble.UngrabbedEvent += HandleSelectionBubbleGrabEnded;
        selectionBubble.AutohandReleaseEvent += HandleSelectionBubbleGrabEnded;
        ownershipEventsSubscribed = true;
    }

    private void UnsubscribeFromOwnershipEvents()
    {
        if (!ownershipEventsSubscribed || selectionBubble == null)
        {
            return;
        }

        selectionBubble.PhotonMineEvent -= HandlePhotonMine;
        selectionBubble.PhotonNotMineEvent -= HandlePhotonNotMine;
        selectionBubble.GrabbedEvent -= HandleSelectionBubbleGrabStarted;
        selectionBubble.AutohandGrabEvent -= HandleSelectionBubbleGrabStarted;
        selectionBubble.UngrabbedEvent -= HandleSelectionBubbleGrabEnded;
        selectionBubble.AutohandReleaseEvent -= HandleSelectionBubbleGrabEnded;
        ownershipEventsSubscribed = false;
    }

    /// <summary>
    /// Gaining ownership makes the handles usable, turns the sound back on and recenters the
    /// bubble. When no corner workflow is running, it forces an unlock broadcast that clears any
    /// lock other clients still hold from the previous owner.
    /// </summary>
    private void HandlePhotonMine(CreatorSpace.SelectionBubble bubble)
    {
        if (bubble != selectionBubble)
        {
            return;
        }

        SetHandleOwnershipState(true);
        RefreshLocalResizeAudioOwnership(true);
        RecenterOwnedSelectionBubbleOnCube();

        if (!IsCornerInteractionInProgress())
        {
            BroadcastCornerInteractionLock(false, true);
        }
    }

    /// <summary>
    /// Losing ownership cancels any local drag through SetHandleOwnershipState and mutes the resize
    /// audio.
    /// </summary>
    private void HandlePhotonNotMine(CreatorSpace.SelectionBubble bubble)
    {
        if (bubble != selectionBubble)
        {
            return;
        }

        SetHandleOwnershipState(false);
        RefreshLocalResizeAudioOwnership(false);
    }

    /// <summary>
    /// Decides who wins when a bubble grab starts. An ongoing corner interaction keeps the lock and
    /// forces the bubble to let go; otherwise the bubble takes the lock and any corner handle still
    /// held is released and resnapped.
    /// </summary>
    private void HandleSelectionBubbleGrabStarted(CreatorSpace.SelectionBubble bubble)
    {
        if (bubble != selectionBubble)
        {
            return;
        }

        // Distance hover and actual SelectionBubble grabs share distance-related
        // callbacks in SelectionBubble. Ignore that shared hover while a corner
        // holds the external grab; only real hold evidence continues below.
        if (selectionBubbleExternalGrabActive
            && !IsSelectionBubblePrimaryGrabbableHeld()
            && !selectionBubble.IsDistanceGrabbed())
        {
            RefreshHandleGameObjectState();
            return;
        }

        // Corner priority: the bubble grab is released again instead of interrupting a resize, a
        // release snap or a remote owner's lock.
        if (IsCornerInteractionInProgress())
        {
            interactionLockOwner = InteractionLockOwner.CornerHandle;
            SuppressSelectionBubbleInteraction();
            ForceSelectionBubbleReleaseForCornerLock();
            RefreshHandleGameObjectState();
            return;
        }

        // The bubble now owns interaction, so handles that are somehow still held are released and
        // put back on their corners.
        interactionLockOwner = InteractionLockOwner.SelectionBubble;
        ReleaseAnyUnexpectedHeldHandles();
        RefreshHandleGameObjectState();
    }

    /// <summary>
    /// Grab end is not handled directly; the reconcile works out the new owner of the lock from the
    /// current hold state.
    /// </summary>
    private void HandleSelectionBubbleGrabEnded(CreatorSpace.SelectionBubble bubble)
    {
        if (bubble != selectionBubble)
        {
            return;
        }

        ReconcileMutuallyExclusiveGrabs();
    }

    /// <summary>
    /// Counts the bubble as held when its primary grabbable reports at least one holder.
    /// </summary>
    private bool IsSelectionBubblePrimaryGrabbableHeld()
    {
        return selectionBubble != null
            && selectionBubble.grabbable != null
            && selectionBubble.grabbable.HeldCount(true, true, true) > 0;
    }

    /// <summary>
    /// Actual hold evidence only: a distance grab or a held primary grabbable.
    /// </summary>
    private bool IsSelectionBubbleActuallyGrabbed()
    {
        if (selectionBubble == null)
        {
            return false;
        }

        return selectionBubble.IsDistanceGrabbed() || IsSelectionBubblePrimaryGrabbableHeld();
    }

    /// <summary>
    /// True while any part of a corner workflow holds: a local grab count, an active drag, a
    /// pending release snap, a wait for bubble release, a lock from the remote owner, or a lock
    /// owner already set to CornerHandle.
    /// </summary>
    private bool IsCornerInteractionInProgress()
    {
        return activeCornerInteractionCount > 0
            || activeHandle != null
            || releaseSnapCoroutine != null
            || cornerLockWaitingForBubbleRelease
            || remoteCornerInteractionLocked
            || interactionLockOwner == InteractionLockOwner.CornerHandle;
    }

    /// <summary>
    /// Runs every LateUpdate and after grab changes. Priority order: corner interaction, then a
    /// finished corner still waiting for the bubble to release, then the bubble, then nothing. Each
    /// branch sets interactionLockOwner, the external-grab claim and the handle active state to
    /// match.
    /// </summary>
    private void ReconcileMutuallyExclusiveGrabs()
    {
        bool bubbleOwnsInteraction = IsSelectionBubbleActuallyGrabbed();
        // Leaves out the waiting state, so a finished resize blocked only by a held bubble reaches
        // the waiting branch below instead of the corner branch.
        bool localCornerOwnsInteraction = (activeCornerInteractionCount > 0 && !cornerLockWaitingForBubbleRelease)
            || activeHandle != null
            || releaseSnapCoroutine != null;

        // A lock inherited from the previous owner ends once this client owns the cube, because
        // that owner drops its corner workflow on ownership loss.
        if (HasLocalOwnership() && remoteCornerInteractionLocked)
        {
            remoteCornerInteractionLocked = false;
            RefreshSelectionBubbleExternalGrabState();
            if (!localCornerOwnsInteraction && !cornerLockWaitingForBubbleRelease)
            {
                BroadcastCornerInteractionLock(false, true);
            }
        }
        // Computed after the inherited lock is cleared, so on an owner this is always false.
        bool remoteCornerOwnsInteraction = !HasLocalOwnership() && remoteCornerInteractionLocked;

        // Corner interaction has priority while its own held state or an owner
        // authoritative lock is active.
        if (localCornerOwnsInteraction || remoteCornerOwnsInteraction)
        {
            interactionLockOwner = InteractionLockOwner.CornerHandle;
            SuppressSelectionBubbleInteraction();
            if (bubbleOwnsInteraction)
            {
                ForceSelectionBubbleReleaseForCornerLock();
            }
            RefreshHandleGameObjectState();
            return;
        }

        // A finished corner interaction stays locked until the bubble has released.
        if (cornerLockWaitingForBubbleRelease)
        {
            interactionLockOwner = InteractionLockOwner.CornerHandle;
            SuppressSelectionBubbleInteraction();
            if (bubbleOwnsInteraction)
            {
                ForceSelectionBubbleReleaseForCornerLock();
                RefreshHandleGameObjectState();
                return;
            }

            // The bubble has let go, so the deferred corner workflow finishes here: the count
            // drops, the external grab is released and other clients are told the lock is gone.
            cornerLockWaitingForBubbleRelease = false;
            interactionLockOwner = InteractionLockOwner.None;
            EndLocalCornerInteraction();
            RestoreSelectionBubbleInteraction();
            BroadcastCornerInteractionLock(false, false);
            RefreshHandleGameObjectState();
            return;
        }

        // No corner workflow is running; the bubble owns interaction, so stray handle holds are
        // undone.
        if (bubbleOwnsInteraction)
        {
            interactionLockOwner = InteractionLockOwner.SelectionBubble;
            RestoreSelectionBubbleInteraction();
            ReleaseAnyUnexpectedHeldHandles();
            RefreshHandleGameObjectState();
            return;
        }

        // Nobody holds anything, so the lock is cleared and the handles become available if this
        // client is the owner.
        interactionLockOwner = InteractionLockOwner.None;
        RestoreSelectionBubbleInteraction();
        RefreshHandleGameObjectState();
    }

    /// <summary>
    /// Each call must be matched by EndLocalCornerInteraction; the external-grab claim follows the
    /// count.
    /// </summary>
    private void BeginLocalCornerInteraction()
    {
        activeCornerInteractionCount++;
        RefreshSelectionBubbleExternalGrabState();
    }

    /// <summary>
    /// Guards against going below zero, since both CompleteCornerInteractionLock and the waiting
    /// branch of the reconcile may end a workflow.
    /// </summary>
    private void EndLocalCornerInteraction()
    {
        if (activeCornerInteractionCount <= 0)
        {
            return;
        }

        activeCornerInteractionCount--;
        RefreshSelectionBubbleExternalGrabState();
    }

    /// <summary>
    /// Drops every local workflow at once, used when ownership is lost.
    /// </summary>
    private void ClearLocalCornerInteractions()
    {
        activeCornerInteractionCount = 0;
        RefreshSelectionBubbleExternalGrabState();
    }

    /// <summary>
    /// Holds one SelectionBubble external-grab claim for the whole corner
    /// workflow, including local interactions, the remote lock and the wait
    /// for the bubble to release.
    /// </summary>
    private void RefreshSelectionBubbleExternalGrabState()
    {
        if (selectionBubble == null)
        {
            selectionBubbleExternalGrabActive = false;
            return;
        }

        // The claim also covers the remote lock and the wait for release, so a non-owner keeps its
        // bubble suppressed while the owner drags.
        bool shouldBeExternallyGrabbed = activeCornerInteractionCount > 0
            || remoteCornerInteractionLocked
            || cornerLockWaitingForBubbleRelease;

        // Begin is called only on a false-to-true change and End only on a true-to-false change,
        // so repeated refreshes never stack claims.
        if (selectionBubbleExternalGrabActive == shouldBeExternallyGrabbed)
        {
            return;
        }

        selectionBubbleExternalGrabActive = shouldBeExternallyGrabbed;
        if (shouldBeExternallyGrabbed)
        {
            selectionBubble.BeginExternalGrab();
        }
        else
        {
            selectionBubble.EndExternalGrab();
        }
    }

    /// <summary>
    /// Both of these only re-evaluate the claim from the current flags; callers must set those
    /// flags first.
    /// </summary>
    private void SuppressSelectionBubbleInteraction()
    {
        RefreshSelectionBubbleExternalGrabState();
    }

    private void RestoreSelectionBubbleInteraction()
    {
        RefreshSelectionBubbleExternalGrabState();
    }

    /// <summary>
    /// Ends both kinds of bubble hold, distance grab and direct hold, so that neither keeps
    /// competing with the corner lock.
    /// </summary>
    private void ForceSelectionBubbleReleaseForCornerLock()
    {
        if (selectionBubble == null)
        {
            return;
        }

        if (selectionBubble.IsDistanceGrabbed())
        {
            selectionBubble.AttemptDistanceRelease(false);
        }

        if (IsSelectionBubblePrimaryGrabbableHeld())
        {
            selectionBubble.ForceAutohandRelease();
        }
    }

    /// <summary>
    /// Only held handles are affected; each is routed through RequestRejectedHandleRelease, which
    /// deduplicates per handle.
    /// </summary>
    private void ReleaseAnyUnexpectedHeldHandles()
    {
        if (cornerHandles == null)
        {
            return;
        }

        foreach (CornerHandle handle in cornerHandles)
        {
            if (handle != null
                && handle.grabbable != null
                && handle.grabbable.HeldCount(true, true, true) > 0)
            {
                RequestRejectedHandleRelease(handle);
            }
        }
    }

    /// <summary>
    /// Starts at most one release-and-resnap coroutine per grabbable; the coroutine removes its
    /// grabbable from the pending set when it finishes.
    /// </summary>
    private void RequestRejectedHandleRelease(CornerHandle rejectedHandle)
    {
        if (rejectedHandle == null || rejectedHandle.grabbable == null)
        {
            return;
        }

        // Only one release-and-resnap routine may run per handle at a time.
        if (!rejectedHandleResnapsPending.Add(rejectedHandle.grabbable))
        {
            return;
        }

        StartCoroutine(RejectHandleGrabAndResnap(rejectedHandle));
    }

    /// <summary>
    /// Shows handles only to an owner when neither the bubble nor a remote lock holds interaction,
    /// by toggling each handle GameObject's active state. SetHandleOwnershipState passes the new
    /// ownership in before HasLocalOwnership reflects it elsewhere.
    /// </summary>
    private void RefreshHandleGameObjectState(bool? ownershipOverride = null)
    {
        bool localPlayerOwnsCube = ownershipOverride ?? HasLocalOwnership();

        // A corner-owned lock stops a live bubble hold from counting here, so the handle in use is
        // not deactivated in the middle of a corner workflow.
        bool bubbleOwnsInteraction = interactionLockOwner == InteractionLockOwner.SelectionBubble
            || cornerLockWaitingForBubbleRelease
            || (interactionLockOwner != InteractionLockOwner.CornerHandle && IsSelectionBubbleActuallyGrabbed());
        bool handlesShouldBeAvailable = localPlayerOwnsCube
            && !bubbleOwnsInteraction
            && !remoteCornerInteractionLocked;

        if (cornerHandles == null)
        {
            return;
        }

        bool handleStateChanged = false;

        foreach (CornerHandle entry in cornerHandles)
        {
            if (entry == null || entry.grabbable == null)
            {
                continue;
            }

            GameObject handleObject = entry.grabbable.gameObject;
            if (handleObject.activeSelf != handlesShouldBeAvailable)
            {
                handleObject.SetActive(handlesShouldBeAvailable);
                handleStateChanged = true;
            }
        }

        // After handles become available again, put them back on their corners
        // whenever no corner is being resized.
        if (handleStateChanged && handlesShouldBeAvailable && activeHandle == null)
        {
            ReanchorIdleHandlesToCube();
        }
    }

    /// <summary>
    /// Called once a release snap finishes. If the bubble is still held, the lock is kept and the
    /// reconcile finishes the workflow after the bubble lets go; otherwise the workflow ends now
    /// and an unlock is broadcast.
    /// </summary>
    private void CompleteCornerInteractionLock()
    {
        if (IsSelectionBubbleActuallyGrabbed())
        {
            cornerLockWaitingForBubbleRelease = true;
            interactionLockOwner = InteractionLockOwner.CornerHandle;
            SuppressSelectionBubbleInteraction();
            ForceSelectionBubbleReleaseForCornerLock();
        }
        else
        {
            cornerLockWaitingForBubbleRelease = false;
            interactionLockOwner = InteractionLockOwner.None;
            EndLocalCornerInteraction();
            RestoreSelectionBubbleInteraction();
            BroadcastCornerInteractionLock(false, false);
        }

        RefreshHandleGameObjectState();
    }

    /// <summary>
    /// Undoes a grab that was not accepted: it releases the hands, waits one physics step, then
    /// makes the body kinematic and places it on its corner.
    /// </summary>
    private IEnumerator RejectHandleGrabAndResnap(CornerHandle rejectedHandle)
    {
        Grabbable rejectedGrabbable = rejectedHandle != null ? rejectedHandle.grabbable : null;

        if (rejectedHandle == null)
        {
            if (rejectedGrabbable != null)
            {
                rejectedHandleResnapsPending.Remove(rejectedGrabbable);
            }

            yield break;
        }

        if (rejectedGrabbable != null && rejectedGrabbable.HeldCount(true, true, true) > 0)
        {
            rejectedGrabbable.ForceHandsRelease();
        }

        // Let the forced release complete before repositioning the body.
        yield return new WaitForFixedUpdate();

        // Only after the release completes should the rejected body be force-synchronized.
        if (rejectedHandle.body != null)
        {
            // Kinematic first, so the physics step cannot move the body off the corner it is
            // placed on next.
            SetHandleKinematic(rejectedHandle, true);
            PositionHandleAtCorner(rejectedHandle);
            // Pushes the new transforms into the physics scene now rather than waiting for the
            // next simulation step.
            Physics.SyncTransforms();
        }

        if (rejectedGrabbable != null)
        {
            rejectedHandleResnapsPending.Remove(rejectedGrabbable);
        }
    }    private bool HasLocalOwnership()
    {
        // Without a SelectionBubble the cube counts as locally owned.
        return selectionBubble == null || selectionBubble.HasOwnership();
    }

    /// <summary>
    /// Applies an ownership change to every dependent subsystem. On gain it takes over the last
    /// received target bounds; on loss it cancels the local drag; both ways it clears the other
    /// side's resize state and refreshes handles, fill toggle, timer and audio.
    /// </summary>
    private void SetHandleOwnershipState(bool localPlayerOwnsCube)
    {
        // A corner lock that is still being released by the previous owner
        // keeps the handles locked on the new owner.
        bool handoffReleaseInProgress = localPlayerOwnsCube
            && remoteCornerInteractionLocked
            && selectionBubbleExternalGrabActive;

        // A new owner takes over the last received target bounds directly
        // instead of a partially interpolated value.
        bool ownershipPromotionEditedLocalBounds = false;
        // Example: interpolation stopped at x = 1.8 with a received target of 2.0; the new owner
        // jumps to 2.0 and rebuilds, so its first outgoing payload matches what the others already
        // received.
        if (localPlayerOwnsCube && remoteBoundsTargetInitialized)
        {
            ownershipPromotionEditedLocalBounds = !ApproximatelyEqual(localMin, remoteTargetLocalMin)
                || !ApproximatelyEqual(localMax, remoteTargetLocalMax);

            localMin = remoteTargetLocalMin;
            localMax = remoteTargetLocalMax;
            remoteBoundsInterpolationActive = false;
            remoteBoundsTargetInitialized = false;

            if (ownershipPromotionEditedLocalBounds)
            {
                RebuildCube(skipActiveHandle: false);
                onBoundsChanged?.Invoke(localMin, localMax);
            }
        }
        else if (!localPlayerOwnsCube)
        {
            remoteBoundsTargetInitialized = false;
            remoteBoundsInterpolationActive = false;
        }

        // The remote-state fields are reset on both branches; only remoteCornerInteractionLocked
        // differs, keeping the handoff lock on a new owner.
        if (!localPlayerOwnsCube)
        {
            // Do not continue producing authoritative network updates while not the owner.
            CancelLocalResizeForOwnershipLoss();
            lastBroadcastCornerInteractionLockState = false;
            remoteIsResizing = false;
            remoteCornerInteractionLocked = false;
            remoteActiveCorner = CornerId.MinX_MinY_MinZ;
            remoteActiveAxisMask = 0;
            remoteRecenterPending = false;
            remoteReleaseStabilizationFrames = 0;
            remoteStableSpawnableWorldPoseValid = false;
        }
        else
        {
            // Taking ownership clears the previous owner's received resize state.
            lastBroadcastCornerInteractionLockState = false;
            remoteIsResizing = false;
            remoteCornerInteractionLocked = handoffReleaseInProgress;
            remoteActiveCorner = CornerId.MinX_MinY_MinZ;
            remoteActiveAxisMask = 0;
            remoteRecenterPending = false;
            remoteReleaseStabilizationFrames = 0;
            remoteStableSpawnableWorldPoseValid = false;
        }

        // The claim is refreshed before the handle state so that the handle availability check
        // sees the final lock flags.
        RefreshSelectionBubbleExternalGrabState();
        RefreshHandleGameObjectState(localPlayerOwnsCube);

        if (localPlayerOwnsCube)
        {
            // Colliders under the handles may have changed since OnEnable, so the new owner sets
            // the collision ignores again.
            ConfigureHandleVolumeCollisionIgnores();
        }

        RefreshFillToggleInteractability(localPlayerOwnsCube);

        RefreshTimedWireframeOwnershipState(localPlayerOwnsCube);

        RefreshLocalResizeAudioOwnership(localPlayerOwnsCube);

        // While a handoff release is in progress, keep the corner lock until the next LateUpdate clears it.
        if (localPlayerOwnsCube && !handoffReleaseInProgress)
        {
            ReconcileMutuallyExclusiveGrabs();
        }

        UpdateEnergyFlowLines();
    }

    /// <summary>
    /// Abandons a local drag when ownership is lost: it forces the hand off the handle, stops both
    /// snap coroutines, undoes grabbable, layer and lock changes, then resnaps the dropped handle
    /// in a coroutine.
    /// </summary>
    private void CancelLocalResizeForOwnershipLoss()
    {
        CornerHandle handleToRecover = activeHandle;

        // Release any live local grab, but keep the handle so it can be
        // snapped back to its corner after the physics step.
        if (handleToRecover != null
            && handleToRecover.grabbable != null
            && handleToRecover.grabbable.HeldCount(true, true, true) > 0)
        {
            handleToRecover.grabbable.ForceHandsRelease();
        }

        if (releaseSnapCoroutine != null)
        {
            StopCoroutine(releaseSnapCoroutine);
            releaseSnapCoroutine = null;
        }

        if (ownershipLossSnapCoroutine != null)
        {
            StopCoroutine(ownershipLossSnapCoroutine);
            ownershipLossSnapCoroutine = null;
        }

        // Cleared after the forced release, so a release event fired by it does not match
        // activeHandle and does not start the normal snap.
        activeHandle = null;
        rejectedHandleResnapsPending.Clear();

        cornerLockWaitingForBubbleRelease = false;
        interactionLockOwner = InteractionLockOwner.None;

        ResetActiveAxes();
        RestoreHandleGrabbableStates();
        RestoreResizeInteractionLayers();
        ClearLocalCornerInteractions();
        RestoreSelectionBubbleInteraction();
        SetEnergyFlowEnabled(false);

        // Recovery runs only for the handle that was being dragged; idle handles are already on
        // their corners.
        if (handleToRecover != null)
        {
            ownershipLossSnapCoroutine = StartCoroutine(RecoverHandleAfterOwnershipLoss(handleToRecover));
        }
    }

    /// <summary>
    /// Snaps a handle that was held during ownership loss back to its corner,
    /// once after the next physics step and once more a frame later.
    /// </summary>
    private IEnumerator RecoverHandleAfterOwnershipLoss(CornerHandle handleToRecover)
    {
        // The first snap waits for the physics step that carries out the forced release; the
        // second, one frame later, puts the handle back if anything moved it in between.
        yield return new WaitForFixedUpdate();

        if (handleToRecover != null && handleToRecover.body != null)
        {
            SetHandleKinematic(handleToRecover, true);
            PositionHandleAtCorner(handleToRecover);
            Physics.SyncTransforms();

            yield return null;

            SetHandleKinematic(handleToRecover, true);
            PositionHandleAtCorner(handleToRecover);
            Physics.SyncTransforms();
        }

        ownershipLossSnapCoroutine = null;
    }

    /// <summary>
    /// Releases the wireframe timer, the toggle listener, the bubble's external grab, the audio
    /// changes and the bubble events before the component goes away.
    /// </summary>
    private void OnDestroy()
    {
        ShutdownTimedWireframeVisibilityFeature(restoreTriggerColliderState: true);

        UnsubscribeFromFillToggle();

        activeCornerInteractionCount = 0;
        remoteCornerInteractionLocked = false;
        cornerLockWaitingForBubbleRelease = false;
        // All three claim sources are cleared first, so the refresh calls EndExternalGrab if a
        // claim was still held.
        RefreshSelectionBubbleExternalGrabState();

        RestoreLocalResizeAudioState();
        UnsubscribeFromOwnershipEvents();
    }

    /// <summary>
    /// Initialize does work only on its first call, but event subscriptions and the owner-dependent
    /// state are set up again on every enable.
    /// </summary>
    private void OnEnable()
    {
        Initialize();
        SubscribeToHandles();
        ConfigureHandleVolumeCollisionIgnores();

        SubscribeToFillToggle();

        if (selectionBubble == null)
        {
            selectionBubble = GetComponentInParent<CreatorSpace.SelectionBubble>();
        }

        RefreshTimedWireframeOwnershipState(HasLocalOwnership());

        RefreshLocalResizeAudioOwnership(HasLocalOwnership());
        RefreshSelectionBubbleExternalGrabState();
    }

    /// <summary>
    /// Undoes every live interaction effect without waiting for physics: it broadcasts an unlock if
    /// this owner was mid-workflow, puts a dragged handle straight back on its corner and clears
    /// all local and remote lock state.
    /// </summary>
    private void OnDisable()
    {
        if (HasLocalOwnership() && IsCornerInteractionInProgress())
        {
            // Sent while ownership and peer registration still hold, because the broadcast is
            // skipped otherwise.
            BroadcastCornerInteractionLock(false);
        }

        ShutdownTimedWireframeVisibilityFeature(restoreTriggerColliderState: true);

        UnsubscribeFromFillToggle();
        UnsubscribeFromHandles();

        if (releaseSnapCoroutine != null)
        {
            StopCoroutine(releaseSnapCoroutine);
            releaseSnapCoroutine = null;
        }

        if (ownershipLossSnapCoroutine != null)
        {
            StopCoroutine(ownershipLossSnapCoroutine);
            ownershipLossSnapCoroutine = null;
        }

        // The snap coroutines were just stopped, so the dragged handle is placed back on its
        // corner synchronously.
        if (activeHandle != null)
        {
            SetHandleKinematic(activeHandle, true);
            PositionHandleAtCorner(activeHandle);
            Physics.SyncTransforms();
        }

        activeHandle = null;
        rejectedHandleResnapsPending.Clear();

        cornerLockWaitingForBubbleRelease = false;
        interactionLockOwner = InteractionLockOwner.None;
        activeCornerInteractionCount = 0;
        remoteCornerInteractionLocked = false;
        remoteBoundsTargetInitialized = false;
        remoteBoundsInterpolationActive = false;
        ResetActiveAxes();
        RestoreHandleGrabbableStates();
        SetEnergyFlowEnabled(false);
        RestoreResizeInteractionLayers();
        RestoreSelectionBubbleInteraction();
        RefreshLocalResizeAudioOwnership(false);
    }

    /// <summary>
    /// Per-frame order: settle the grab lock, keep the timer pause and its gauge current, hold the
    /// remote parent pose, advance remote bounds, redraw after bounds or root-pose changes, and
    /// finally apply the owner's drag.
    /// </summary>
    private void LateUpdate()
    {
        ReconcileMutuallyExclusiveGrabs();

        // Re-assert the owner-only pause state every frame while it is applied.
        if (timedWireframePauseApplied && HasLocalOwnership())
        {
            RefreshTimedWireframeTimerPauseState();
        }

        UpdateTimedWireframeTimerProgressImage();

        MaintainRemoteSpawnableWorldPose();

        bool remoteBoundsChanged = StepRemoteBoundsInterpolation();

        // The SelectionBubble can move this hierarchy directly, so detect
        // changes of the cube-root transform here.
        bool cubeWorldPoseChanged = HasCubeWorldPoseChanged();
        MaintainCubeCenterAfterHierarchyPoseChange(cubeWorldPoseChanged);

        if (remoteBoundsChanged || cubeWorldPoseChanged)
        {
            UpdateFaceLineRenderers();

            if (remoteBoundsChanged)
            {
                UpdateVolumeCollider();
            }

            // Non-owners deactivate their handles, so only the owner moves them back onto the
            // corners after the root moves.
            if (cubeWorldPoseChanged && HasLocalOwnership())
            {
                ReanchorIdleHandlesToCube();
            }

            // UpdateVolumeCollider already updates the fill. If only the root pose
            // changed, refresh the fill and sockets here.
            if (!remoteBoundsChanged)
            {
                UpdateFillAndToggleTransforms();
                UpdatePelvotiaColorSocketPositions();
            }

            // The pose is cached last, so the next frame only detects movement that happens after
            // this redraw.
            UpdateEnergyFlowLines();
            CacheCubeWorldPose();
        }

        // Only the owner's accepted drag with a valid body produces resize steps.
        if (!HasLocalOwnership() || activeHandle == null || activeHandle.body == null)
        {
            return;
        }

        // Measured in root-local space, so an axis of the delta matches an axis of the bounds even
        // if the cube root is rotated.
        Vector3 localDragDelta = transform.InverseTransformPoint(activeHandle.body.position) - dragStartHandleLocalPosition;

        switch (resizeMode)
        {
            case ResizeMode.SingleAxis:
                UpdateSingleAxisResize(localDragDelta);
                break;

            case ResizeMode.MultiAxis:
                UpdateMultiAxisResize(localDragDelta);
                break;
        }
    }

    /// <summary>
    /// Moves non-owner bounds toward the received target and returns true only when
    /// localMin/localMax actually changed this frame.
    /// </summary>
    private bool StepRemoteBoundsInterpolation()
    {
        if (HasLocalOwnership() || !remoteBoundsTargetInitialized || !remoteBoundsInterpolationActive)
        {
            return false;
        }

        Vector3 nextMin;
        Vector3 nextMax;

        if (remoteResizeInterpolationSpeed <= 0f)
        {
            nextMin = remoteTargetLocalMin;
            nextMax = remoteTargetLocalMax;
        }
        else
        {
            // The factor does not depend on frame rate: with speed 25 and deltaTime 1/60 it is
            // about 0.34, so a 1.0 gap shrinks to about 0.66 in one frame.
            float smoothingFactor = 1f - Mathf.Exp(-remoteResizeInterpolationSpeed * Time.deltaTime);
            nextMin = Vector3.LerpUnclamped(localMin, remoteTargetLocalMin, smoothingFactor);
            nextMax = Vector3.LerpUnclamped(localMax, remoteTargetLocalMax, smoothingFactor);
        }

        // Close enough to the target means an exact snap to it, which stops interpolation instead
        // of creeping toward it indefinitely.
        float snapToleranceSquared = remoteResizeSnapTolerance * remoteResizeSnapTolerance;
        if ((nextMin - remoteTargetLocalMin).sqrMagnitude <= snapToleranceSquared
            && (nextMax - remoteTargetLocalMax).sqrMagnitude <= snapToleranceSquared)
        {
            nextMin = remoteTargetLocalMin;
            nextMax = remoteTargetLocalMax;
            remoteBoundsInterpolationActive = false;
        }

        if (ApproximatelyEqual(localMin, nextMin) && ApproximatelyEqual(localMax, nextMax))
        {
            return false;
        }

        localMin = nextMin;
        localMax = nextMax;
        return true;
    }

    /// <summary>
    /// Records the owner's bounds. Applying at once also stops interpolation; otherwise
    /// interpolation runs only when the current bounds differ from the target.
    /// </summary>
    private void SetRemoteBoundsTarget(Vector3 incomingMin, Vector3 incomingMax, bool applyImmediately)
    {
        remoteTargetLocalMin = incomingMin;
        remoteTargetLocalMax = incomingMax;
        remoteBoundsTargetInitialized = true;

        if (applyImmediately)
        {
            localMin = incomingMin;
            localMax = incomingMax;
            remoteBoundsInterpolationActive = false;
            return;
        }

        remoteBoundsInterpolationActive = !ApproximatelyEqual(localMin, incomingMin)
            || !ApproximatelyEqual(localMax, incomingMax);
    }

    /// <summary>
    /// One-time setup in dependency order: bounds first, then handles and collision ignores, then
    /// owner-dependent audio and claims, then the visuals fitted to the bounds, and finally the
    /// cached root pose.
    /// </summary>
    private void Initialize()
    {
        if (initialized)
        {
            return;
        }

        SetInitialBounds();
        ResolveHandles();
        ConfigureHandleVolumeCollisionIgnores();
        CacheLineColors();

        if (localResizeAudioSource == null)
        {
            localResizeAudioSource = GetComponent<AudioSource>();
        }

        if (selectionBubble == null)
        {
            selectionBubble = GetComponentInParent<CreatorSpace.SelectionBubble>();
        }
        CacheLocalResizeAudioState();
        RefreshLocalResizeAudioOwnership(HasLocalOwnership());
        RefreshSelectionBubbleExternalGrabState();
        ValidateVolumeColliderSetup();
        ConfigureEnergyFlowLines();
        InitializeFillFeature();
        InitializePelvotiaColorFeature();
        // Rebuilds the lines, collider and handles; the timer trigger is set up afterwards so its
        // cached edge gap is measured against these initial bounds.
        RebuildCube(false);
        InitializeTimedWireframeVisibilityFeature();
        UpdateTimedWireframeResetTriggerCollider();
        SetEnergyFlowEnabled(false);
        CacheCubeWorldPose();

        initialized = true;
    }

    /// <summary>
    /// Example: size (1,1,1) at center (0,0,0) gives min (-0.5,-0.5,-0.5) and max (0.5,0.5,0.5); an
    /// initial size of 0.1 on an axis with minimum 0.25 is raised to 0.25.
    /// </summary>
    private void SetInitialBounds()
    {
        Vector3 size = new Vector3(
            Mathf.Max(initialLocalSize.x, minimumSize.x),
            Mathf.Max(initialLocalSize.y, minimumSize.y),
            Mathf.Max(initialLocalSize.z, minimumSize.z));

        size = ApplyMaximumSize(size);
        localMin = initialLocalCenter - size * 0.5f;
        localMax = initialLocalCenter + size * 0.5f;
    }

    /// <summary>
    /// Validates the Inspector entries and builds the grabbable lookup. Entries are skipped when
    /// their corner repeats, they have no Rigidbody, body and grabbable sit on different objects,
    /// they use the root Rigidbody, or the grabbable was already seen.
    /// </summary>
    private void ResolveHandles()
    {
        handleLookup.Clear();
        Array.Clear(handlesByCorner, 0, handlesByCorner.Length);

        if (cornerHandles == null)
        {
            return;
        }

        // The first entry for a corner wins; later entries for the same corner are logged and
        // skipped.
        HashSet<CornerId> assignedCorners = new HashSet<CornerId>();
        Rigidbody rootBody = GetComponent<Rigidbody>();

        foreach (CornerHandle entry in cornerHandles)
        {
            if (entry == null || entry.grabbable == null)
            {
                continue;
            }

            if (!assignedCorners.Add(entry.corner))
            {
                Debug.LogError("Duplicate corner assignment found for " + string.Format("'{0}'.", entry.corner), this);
                continue;
            }

            if (entry.body == null)
            {
                entry.body = entry.grabbable.GetComponent<Rigidbody>();
            }

            if (entry.body == null)
            {
                Debug.LogError("Corner handle '" + entry.grabbable.name + "' requires its own Rigidbody.", entry.grabbable);
                continue;
            }

            if (entry.body.gameObject != entry.grabbable.gameObject)
            {
                Debug.LogError("The Rigidbody and Grabbable for '" + entry.grabbable.name + "' must be on the same GameObject.", entry.grabbable);
                continue;
            }

            if (entry.body == rootBody)
            {
                Debug.LogError("Corner handle '" + entry.grabbable.name + "' is using the cube root Rigidbody. Each corner must have its own Rigidbody.", entry.grabbable);
                continue;
            }

            // Idle handles stay kinematic with gravity off; HandleGrabbed makes only the grabbed
            // one dynamic.
            entry.body.useGravity = false;
            entry.body.isKinematic = true;
            entry.rootRelativeRotation = Quaternion.Inverse(transform.rotation) * entry.body.rotation;

            if (handleLookup.ContainsKey(entry.grabbable))
            {
                Debug.LogError("The Grabbable '" + entry.grabbable.name + "' has been assigned more than once.", entry.grabbable);
                continue;
            }

            handleLookup.Add(entry.grabbable, entry);
            handlesByCorner[(int)entry.corner] = entry;
        }
    }

    /// <summary>
    /// Stops the handles from pushing against the volume collider they sit on. It runs at init, on
    /// enable and on ownership gain.
    /// </summary>
    private void ConfigureHandleVolumeCollisionIgnores()
    {
        if (volumeCollider == null || cornerHandles == null)
        {
            return;
        }

        foreach (CornerHandle entry in cornerHandles)
        {
            if (entry == null || entry.body == null)
            {
                continue;
            }

            handleColliderBuffer.Clear();
            entry.body.GetComponentsInChildren<Collider>(true, handleColliderBuffer);

            for (int colliderIndex = 0; colliderIndex < handleColliderBuffer.Count; colliderIndex++)
            {
                Collider handleCollider = handleColliderBuffer[colliderIndex];
                if (handleCollider == null || handleCollider == volumeCollider)
                {
                    continue;
                }

                Physics.IgnoreCollision(handleCollider, volumeCollider, true);
            }
        }

        handleColliderBuffer.Clear();
    }

    /// <summary>
    /// Warns only when the volume collider sits on a separate child whose local transform is not
    /// identity; a collider on the root itself is accepted.
    /// </summary>
    private void ValidateVolumeColliderSetup()
    {
        if (volumeCollider == null)
        {
            return;
        }

        Transform volumeTransform = volumeCollider.transform;
        if (volumeTransform == transform)
        {
            return;
        }

        bool hasLocalOffset = volumeTransform.localPosition.sqrMagnitude > 0.000001f;
        bool hasLocalRotation = Quaternion.Angle(volumeTransform.localRotation, Quaternion.identity) > 0.001f;
        bool hasLocalScale = (volumeTransform.localScale - Vector3.one).sqrMagnitude > 0.000001f;

        if (hasLocalOffset || hasLocalRotation || hasLocalScale)
        {
            Debug.LogWarning(
                "The volume collider '" + volumeCollider.name + "' should have local position (0,0,0), local rotation identity, and local scale (1,1,1).",
                volumeCollider);
        }
    }

    private void ConfigureEnergyFlowLines()
    {
        ConfigureEnergyLine(energyEdgeX);
        ConfigureEnergyLine(energyEdgeY);
        ConfigureEnergyLine(energyEdgeZ);
    }

    /// <summary>
    /// Sets each energy line up as a hidden two-point segment; UpdateEnergyFlowLinesFromState fills
    /// in positions and visibility later.
    /// </summary>
    private void ConfigureEnergyLine(LineRenderer lineRenderer)
    {
        if (lineRenderer == null)
        {
            return;
        }

        lineRenderer.loop = false;
        lineRenderer.positionCount = 2;

        if (forceEnergyTextureModeTile)
        {
            lineRenderer.textureMode = LineTextureMode.Tile;
        }

        lineRenderer.enabled = false;
    }

    /// <summary>
    /// Subscribes every entry that has a grabbable, including ones ResolveHandles rejected;
    /// HandleGrabbed filters those out through handleLookup.
    /// </summary>
    private void SubscribeToHandles()
    {
        if (subscribed || cornerHandles == null)
        {
            return;
        }

        foreach (CornerHandle entry in cornerHandles)
        {
            if (entry == null || entry.grabbable == null)
            {
                continue;
            }

            entry.grabbable.OnGrabEvent += HandleGrabbed;
            entry.grabbable.OnReleaseEvent += HandleReleased;
        }

        subscribed = true;
    }

    private void UnsubscribeFromHandles()
    {
        if (!subscribed || cornerHandles == null)
        {
            return;
        }

        foreach (CornerHandle entry in cornerHandles)
        {
            if (entry == null || entry.grabbable == null)
            {
                continue;
            }

            entry.grabbable.OnGrabEvent -= HandleGrabbed;
            entry.grabbable.OnReleaseEvent -= HandleReleased;
        }

        subscribed = false;
    }

    /// <summary>
    /// Accepts a grab only on an owner that holds no other claim; any other grab is undone by a
    /// forced release and resnap. An accepted grab takes the corner lock, broadcasts it, snapshots
    /// the drag start and makes the handle dynamic.
    /// </summary>
    private void HandleGrabbed(Hand hand, Grabbable grabbable)
    {
        if (!handleLookup.TryGetValue(grabbable, out CornerHandle grabbedHandle))
        {
            return;
        }

        // A bubble that already owns interaction, or is physically held, blocks the grab, so the
        // bubble wins when both start together.
        bool bubbleCanCompeteWithHandle = interactionLockOwner == InteractionLockOwner.SelectionBubble
            || IsSelectionBubbleActuallyGrabbed();
        if (!HasLocalOwnership()
            || bubbleCanCompeteWithHandle
            || cornerLockWaitingForBubbleRelease
            || activeHandle != null
            || releaseSnapCoroutine != null)
        {
            RequestRejectedHandleRelease(grabbedHandle);
            return;
        }

        // The lock owner and count are set before the broadcast, so the reconcile in the same
        // LateUpdate keeps the corner lock.
        interactionLockOwner = InteractionLockOwner.CornerHandle;
        cornerLockWaitingForBubbleRelease = false;
        activeHandle = grabbedHandle;
        BeginLocalCornerInteraction();
        SuppressSelectionBubbleInteraction();
        BroadcastCornerInteractionLock(true);

        // Moves the volume collider and the grabbed handle hierarchy onto the resize layer until
        // the release snap restores them.
        ApplyResizeInteractionLayer(grabbedHandle);

        // Snapshot taken before the body turns dynamic, so the first drag delta starts at zero.
        dragStartMin = localMin;
        dragStartMax = localMax;
        dragStartHandleLocalPosition = transform.InverseTransformPoint(grabbedHandle.body.position);

        ResetActiveAxes();
        SetHandleKinematic(grabbedHandle, false);
        SaveAndDisableOtherHandleGrabbables(grabbedHandle);
        RestartAndPauseTimedWireframeTimerForOwner();
        UpdateEnergyFlowLines();
    }

    /// <summary>
    /// Only the release of the handle being dragged counts. Bounds are not touched here; the snap
    /// coroutine places the handle on the corner it last reached.
    /// </summary>
    private void HandleReleased(Hand hand, Grabbable grabbable)
    {
        if (activeHandle == null || activeHandle.grabbable != grabbable)
        {
            return;
        }

        CornerHandle releasedHandle = activeHandle;

        activeHandle = null;
        RefreshTimedWireframeTimerPauseState();
        ResetActiveAxes();
        SetEnergyFlowEnabled(false);

        // Stops any snap still running so that only one snap coroutine exists at a time.
        if (releaseSnapCoroutine != null)
        {
            StopCoroutine(releaseSnapCoroutine);
        }

        releaseSnapCoroutine = StartCoroutine(SnapReleasedHandle(releasedHandle));
    }

    /// <summary>
    /// After one physics step, parks the released body on its snapped corner, recenters the bubble
    /// on the new bounds, restores the grabbables and layers, then finishes or defers the corner
    /// lock.
    /// </summary>
    private IEnumerator SnapReleasedHandle(CornerHandle releasedHandle)
    {
        yield return new WaitForFixedUpdate();

        if (releasedHandle != null && releasedHandle.body != null)
        {
            StopRigidbody(releasedHandle.body);
            releasedHandle.body.useGravity = false;
            releasedHandle.body.isKinematic = true;
            PositionHandleAtCorner(releasedHandle);
            Physics.SyncTransforms();
        }

        // Recentering runs after the handle is placed, so ReanchorIdleHandlesToCube inside it sees
        // consistent bounds.
        RecenterOwnedSelectionBubbleOnCube();

        RestoreHandleGrabbableStates();
        RestoreResizeInteractionLayers();
        releaseSnapCoroutine = null;

        // Keep the shared corner lock until the bubble has fully released.
        CompleteCornerInteractionLock();
    }

    /// <summary>
    /// On the first frame the drag qualifies, one axis is committed; from then on only that axis of
    /// the delta is applied.
    /// </summary>
    private void UpdateSingleAxisResize(Vector3 localDragDelta)
    {
        if (lockedSingleAxis == ResizeAxis.None)
        {
            lockedSingleAxis = DetermineSingleResizeAxis(localDragDelta);

            if (lockedSingleAxis == ResizeAxis.None)
            {
                return;
            }

            SetOnlyAxisActive(lockedSingleAxis);
            UpdateEnergyFlowLines();
        }

        // The committed axis keeps resizing even if the hand later moves mostly along another
        // axis.
        if (TryApplyAxisResize(lockedSingleAxis, GetAxisValue(localDragDelta, lockedSingleAxis)))
        {
            ApplyBoundsChanges();
        }
    }

    /// <summary>
    /// Checks each axis against the activation distance independently. Every active axis then
    /// resizes from the same drag delta, and the cube is rebuilt once per frame if any axis
    /// changed.
    /// </summary>
    private void UpdateMultiAxisResize(Vector3 localDragDelta)
    {
        bool activationChanged = false;

        if (!xAxisActive && Mathf.Abs(localDragDelta.x) >= multiAxisActivationDistance)
        {
            xAxisActive = true;
            activationChanged = true;
        }

        if (!yAxisActive && Mathf.Abs(localDragDelta.y) >= multiAxisActivationDistance)
        {
            yAxisActive = true;
            activationChanged = true;
        }

        if (!zAxisActive && Mathf.Abs(localDragDelta.z) >= multiAxisActivationDistance)
        {
            zAxisActive = true;
            activationChanged = true;
        }

        if (activationChanged)
        {
            UpdateEnergyFlowLines();
        }

        bool changed = false;

        if (xAxisActive)
        {
            changed |= TryApplyAxisResize(ResizeAxis.X, localDragDelta.x);
        }

        if (yAxisActive)
        {
            changed |= TryApplyAxisResize(ResizeAxis.Y, localDragDelta.y);
        }

        if (zAxisActive)
        {
            changed |= TryApplyAxisResize(ResizeAxis.Z, localDragDelta.z);
        }

        if (changed)
        {
            ApplyBoundsChanges();
        }
    }

    /// <summary>
    /// Returns the dominant axis, or None if the drag is too short or too even. Example with lock
    /// distance 0.05 and dominance 1.25: (0.1, 0.06, 0) gives X because 0.1 ≥ 0.075; (0.1, 0.09, 0)
    /// gives None because 0.1 &lt; 0.1125.
    /// </summary>
    private ResizeAxis DetermineSingleResizeAxis(Vector3 localDelta)
    {
        float xMagnitude = Mathf.Abs(localDelta.x);
        float yMagnitude = Mathf.Abs(localDelta.y);
        float zMagnitude = Mathf.Abs(localDelta.z);

        float strongestMagnitude;
        float secondStrongestMagnitude;
        ResizeAxis strongestAxis;

        // On ties the earlier axis wins, X then Y; the dominance test then rejects exact ties.
        if (xMagnitude >= yMagnitude && xMagnitude >= zMagnitude)
        {
            strongestMagnitude = xMagnitude;
            secondStrongestMagnitude = Mathf.Max(yMagnitude, zMagnitude);
            strongestAxis = ResizeAxis.X;
        }
        else if (yMagnitude >= xMagnitude && yMagnitude >= zMagnitude)
        {
            strongestMagnitude = yMagnitude;
            secondStrongestMagnitude = Mathf.Max(xMagnitude, zMagnitude);
            strongestAxis = ResizeAxis.Y;
        }
        else
        {
            strongestMagnitude = zMagnitude;
            secondStrongestMagnitude = Mathf.Max(xMagnitude, yMagnitude);
            strongestAxis = ResizeAxis.Z;
        }

        if (strongestMagnitude < singleAxisLockDistance)
        {
            return ResizeAxis.None;
        }

        // If two axes are equally dominant, do not lock to a single axis.
        if (secondStrongestMagnitude > 0.0001f &&
            strongestMagnitude < secondStrongestMagnitude * singleAxisDominanceRequired)
        {
            return ResizeAxis.None;
        }

        return strongestAxis;
    }

    /// <summary>
    /// Moves the grabbed corner's face on one axis to the nearest grid step from its drag-start
    /// position, clamped to the size limits. Returns true only if the face really moved.
    /// </summary>
    private bool TryApplyAxisResize(ResizeAxis axis, float axisDragDelta)
    {
        if (activeHandle == null)
        {
            return false;
        }

        bool maximumSide = IsMaximumSide(activeHandle.corner, axis);

        float startingBoundary = maximumSide
            ? GetAxisValue(dragStartMax, axis)
            : GetAxisValue(dragStartMin, axis);

        // Example: grid 0.25 and drag 0.6 gives RoundToInt(2.4) = 2 steps, so a face starting at
        // 0.5 is proposed at 1.0.
        int steps = Mathf.RoundToInt(axisDragDelta / gridSize);
        float proposedBoundary = startingBoundary + steps * gridSize;
        float clampedBoundary = ClampBoundary(proposedBoundary, axis, maximumSide);

        float currentBoundary = maximumSide
            ? GetAxisValue(localMax, axis)
            : GetAxisValue(localMin, axis);

        // Returns false when the snapped value equals the current one, so sounds and events fire
        // only on an actual step.
        if (Mathf.Approximately(currentBoundary, clampedBoundary))
        {
            return false;
        }

        if (maximumSide)
        {
            SetAxisValue(ref localMax, axis, clampedBoundary);
        }
        else
        {
            SetAxisValue(ref localMin, axis, clampedBoundary);
        }

        return true;
    }

    /// <summary>
    /// Limits the moving face using the opposite face's drag-start position. Example: startingMin
    /// 0, minimum 0.25, maximum 2 keeps a max face within [0.25, 2]; with maximum 0 there is no
    /// upper limit, and a maximum below the minimum acts as the minimum.
    /// </summary>
    private float ClampBoundary(float proposedBoundary, ResizeAxis axis, bool maximumSide)
    {
        float startingMin = GetAxisValue(dragStartMin, axis);
        float startingMax = GetAxisValue(dragStartMax, axis);
        float minimumLength = GetAxisValue(minimumSize, axis);
        float maximumLength = GetAxisValue(maximumSize, axis);

        if (maximumSide)
        {
            float lowestAllowedMax = startingMin + minimumLength;
            float highestAllowedMax = maximumLength > 0f
                ? startingMin + Mathf.Max(minimumLength, maximumLength)
                : Mathf.Infinity;

            return Mathf.Clamp(proposedBoundary, lowestAllowedMax, highestAllowedMax);
        }

        float highestAllowedMin = startingMax - minimumLength;
        float lowestAllowedMin = maximumLength > 0f
            ? startingMax - Mathf.Max(minimumLength, maximumLength)
            : Mathf.NegativeInfinity;

        return Mathf.Clamp(proposedBoundary, lowestAllowedMin, highestAllowedMin);
    }

    /// <summary>
    /// Runs once per frame that changed the bounds. The dragged handle is skipped because the hand
    /// is moving it.
    /// </summary>
    private void ApplyBoundsChanges()
    {
        RebuildCube(true);
        UpdateEnergyFlowLines();
        PlayLocalResizeAudio();
        onBoundsChanged?.Invoke(localMin, localMax);
    }


    /// <summary>
    /// Captures each socket's Y/Z offset from the initial cube center and places the sockets
    /// straight away; the flag is cleared first so a disabled feature never uses stale offsets.
    /// </summary>
    private void InitializePelvotiaColorFeature()
    {
        pelvotiaColorSocketOffsetsCached = false;

        if (!usePelvotiaForColor)
        {
            return;
        }

        CachePelvotiaColorSocketOffsets();
        UpdatePelvotiaColorSocketPositions();
    }

    private void CachePelvotiaColorSocketOffsets()
    {
        if (!usePelvotiaForColor)
        {
            pelvotiaColorSocketOffsetsCached = false;
            return;
        }

        pelvotiaSetColorCenterOffsetYZ = GetPelvotiaSocketCenterOffsetYZ(pelvotiaSetColorSocket);
        pelvotiaFlowCenterOffsetYZ = GetPelvotiaSocketCenterOffsetYZ(pelvotiaFlowSocket);
        pelvotiaColorCenterOffsetYZ = GetPelvotiaSocketCenterOffsetYZ(pelvotiaColorSocket);
        pelvotiaColorSocketOffsetsCached = true;
    }

    /// <summary>
    /// The offset is measured in cube-root space, so it stays correct if the cube root is rotated.
    /// A missing socket gives zero.
    /// </summary>
    private Vector2 GetPelvotiaSocketCenterOffsetYZ(Component socket)
    {
        if (socket == null)
        {
            return Vector2.zero;
        }

        Vector3 rootLocalSocket = transform.InverseTransformPoint(socket.transform.position);
        Vector3 rootLocalCenter = LocalCenter;
        return new Vector2(
            rootLocalSocket.y - rootLocalCenter.y,
            rootLocalSocket.z - rootLocalCenter.z);
    }

    private void UpdatePelvotiaColorSocketPositions()
    {
        if (!usePelvotiaForColor)
        {
            return;
        }

        if (!pelvotiaColorSocketOffsetsCached)
        {
            CachePelvotiaColorSocketOffsets();
            if (!pelvotiaColorSocketOffsetsCached)
            {
                return;
            }
        }

        PositionPelvotiaColorSocket(pelvotiaSetColorSocket, false, pelvotiaSetColorCenterOffsetYZ);
        PositionPelvotiaColorSocket(pelvotiaColorSocket, false, pelvotiaColorCenterOffsetYZ);
        PositionPelvotiaColorSocket(pelvotiaFlowSocket, true, pelvotiaFlowCenterOffsetYZ);
    }

    /// <summary>
    /// Example: localMin.x = -1 and edge distance 1 place a negative-X socket at root-local x = -2;
    /// Y and Z follow the center plus the cached offset.
    /// </summary>
    private void PositionPelvotiaColorSocket(Component socket, bool usePositiveXFace, Vector2 centerOffsetYZ)
    {
        if (socket == null)
        {
            return;
        }

        float edgeDistance = Mathf.Max(0f, pelvotiaColorSocketEdgeDistance);
        Vector3 rootLocalCenter = LocalCenter;
        Vector3 rootLocalPosition = new Vector3(
            usePositiveXFace
                ? localMax.x + edgeDistance
                : localMin.x - edgeDistance,
            rootLocalCenter.y + centerOffsetYZ.x,
            rootLocalCenter.z + centerOffsetYZ.y);

        socket.transform.position = transform.TransformPoint(rootLocalPosition);
    }

    /// <summary>
    /// Looks up the timer controller on this object and then its parents, pairs the trigger
    /// component with its BoxCollider, records the collider's authored enabled state once, and
    /// caches the trigger geometry.
    /// </summary>
    private void InitializeTimedWireframeVisibilityFeature()
    {
        timedWireframeTriggerGeometryCached = false;
        lastTimedWireframeTimerFillAmount = -1f;

        if (!enableTimedWireframeVisibility)
        {
            UpdateTimedWireframeTimerProgressImage(force: true);
            return;
        }

        if (timedWireframeVisibilityController == null)
        {
            timedWireframeVisibilityController = GetComponent<CspaceEnableOnGrab>();
            if (timedWireframeVisibilityController == null)
            {
                timedWireframeVisibilityController = GetComponentInParent<CspaceEnableOnGrab>();
            }
        }

        if (timedWireframeResetTrigger == null && timedWireframeResetTriggerCollider != null)
        {
            timedWireframeResetTrigger = timedWireframeResetTriggerCollider.GetComponent<TriggerDelegateObject>();
        }

        if (timedWireframeResetTriggerCollider == null && timedWireframeResetTrigger != null)
        {
            timedWireframeResetTriggerCollider = timedWireframeResetTrigger.GetComponent<BoxCollider>();
        }

        if (timedWireframeResetTriggerCollider != null && !timedWireframeTriggerColliderInitialEnabledCached)
        {
            timedWireframeTriggerColliderInitialEnabled = timedWireframeResetTriggerCollider.enabled;
            timedWireframeTriggerColliderInitialEnabledCached = true;
        }

        CacheTimedWireframeResetTriggerGeometry();
        UpdateTimedWireframeTimerProgressImage(force: true);
    }

    /// <summary>
    /// Turns on the owner-side timer integration for an owner, turns it off for a non-owner, and
    /// shuts everything down when the feature is disabled.
    /// </summary>
    private void RefreshTimedWireframeOwnershipState(bool localPlayerOwnsCube)
    {
        if (!enableTimedWireframeVisibility)
        {
            ShutdownTimedWireframeVisibilityFeature(restoreTriggerColliderState: true);
            return;
        }

        if (!localPlayerOwnsCube)
        {
            DeactivateTimedWireframeOwnerIntegration();
            return;
        }

        ActivateTimedWireframeOwnerIntegration();
    }

    /// <summary>
    /// The first activation starts from empty occupancy and no pause; repeated calls keep the state
    /// but refresh the subscription, collider, geometry, pause and gauge.
    /// </summary>
    private void ActivateTimedWireframeOwnerIntegration()
    {
        if (!enableTimedWireframeVisibility || !HasLocalOwnership())
        {
            return;
        }

        bool alreadyActive = timedWireframeOwnerIntegrationActive;
        timedWireframeOwnerIntegrationActive = true;

        if (!alreadyActive)
        {
            timedWireframeOwnerPlayerCollidersInside.Clear();
            invalidTimedWireframeOwnerPlayerColliders.Clear();
            timedWireframePauseApplied = false;
        }

        SubscribeToTimedWireframeResetTrigger();
        SetTimedWireframeTriggerColliderForOwnership(true);
        UpdateTimedWireframeResetTriggerCollider();
        RefreshTimedWireframeTimerPauseState();
        UpdateTimedWireframeTimerProgressImage(force: true);
    }

    /// <summary>
    /// Drops the owner-side state without sending the timer any resume; a new owner drives its own
    /// timer.
    /// </summary>
    private void DeactivateTimedWireframeOwnerIntegration()
    {
        UnsubscribeFromTimedWireframeResetTrigger();
        timedWireframeOwnerPlayerCollidersInside.Clear();
        invalidTimedWireframeOwnerPlayerColliders.Clear();
        timedWireframePauseApplied = false;
        timedWireframeOwnerIntegrationActive = false;
        SetTimedWireframeTriggerColliderForOwnership(false);
        UpdateTimedWireframeTimerProgressImage(force: true);
    }

    /// <summary>
    /// Releases a held pause only while still owner, then unhooks and clears occupancy; it is
    /// called on disable, destroy and when the feature is off.
    /// </summary>
    private void ShutdownTimedWireframeVisibilityFeature(bool restoreTriggerColliderState)
    {
        bool hadLocalOwnership = HasLocalOwnership();
        UnsubscribeFromTimedWireframeResetTrigger();
        timedWireframeOwnerPlayerCollidersInside.Clear();
        invalidTimedWireframeOwnerPlayerColliders.Clear();

        if (hadLocalOwnership)
        {
            ReleaseTimedWireframePauseRequest();
        }
        else
        {
            // A new owner has its own fresh local timer. Do not command it after ownership changes.
            timedWireframePauseApplied = false;
        }

        timedWireframeOwnerIntegrationActive = false;

        if (restoreTriggerColliderState)
        {
            RestoreTimedWireframeTriggerColliderInitialState();
        }

        UpdateTimedWireframeTimerProgressImage(force: true);
    }

    /// <summary>
    /// Writes the fill amount only when the controller value changed, the Image no longer matches,
    /// or force is set; everyone except an active owner sees zero.
    /// </summary>
    private void UpdateTimedWireframeTimerProgressImage(bool force = false)
    {
        if (timedWireframeTimerCircleOutline == null)
        {
            return;
        }

        float targetFillAmount = 0f;

        if (enableTimedWireframeVisibility && timedWireframeOwnerIntegrationActive && HasLocalOwnership() && timedWireframeVisibilityController != null)
        {
            targetFillAmount = Mathf.Clamp01(timedWireframeVisibilityController.NormalizedTimeRemaining);
        }

        bool controllerValueChanged = !Mathf.Approximately(lastTimedWireframeTimerFillAmount, targetFillAmount);
        bool imageMismatch = !Mathf.Approximately(timedWireframeTimerCircleOutline.fillAmount, targetFillAmount);

        if (!force && !controllerValueChanged && !imageMismatch)
        {
            return;
        }

        timedWireframeTimerCircleOutline.fillAmount = targetFillAmount;
        lastTimedWireframeTimerFillAmount = targetFillAmount;
    }

    /// <summary>
    /// Enables the trigger only for an owner, and only if it was enabled as authored; before that
    /// state is cached, an owner enables it.
    /// </summary>
    private void SetTimedWireframeTriggerColliderForOwnership(bool localPlayerOwnsCube)
    {
        if (timedWireframeResetTriggerCollider == null)
        {
            return;
        }

        bool shouldEnable = localPlayerOwnsCube
            && (!timedWireframeTriggerColliderInitialEnabledCached || timedWireframeTriggerColliderInitialEnabled);

        if (timedWireframeResetTriggerCollider.enabled != shouldEnable)
        {
            timedWireframeResetTriggerCollider.enabled = shouldEnable;
        }
    }

    /// <summary>
    /// Puts back the authored enabled state, if one was recorded.
    /// </summary>
    private void RestoreTimedWireframeTriggerColliderInitialState()
    {
        if (timedWireframeResetTriggerCollider == null || !timedWireframeTriggerColliderInitialEnabledCached)
        {
            return;
        }

        timedWireframeResetTriggerCollider.enabled = timedWireframeTriggerColliderInitialEnabled;
    }

    /// <summary>
    /// Subscribes only as owner, at most once at a time.
    /// </summary>
    private void SubscribeToTimedWireframeResetTrigger()
    {
        if (!enableTimedWireframeVisibility
            || !HasLocalOwnership()
            || timedWireframeTriggerSubscribed
            || timedWireframeResetTrigger == null)
        {
            return;
        }

        timedWireframeResetTrigger.OnTriggerEnterEvent += HandleTimedWireframeTriggerEnter;
        timedWireframeResetTrigger.OnTriggerExitEvent += HandleTimedWireframeTriggerExit;
        timedWireframeTriggerSubscribed = true;
    }

    private void UnsubscribeFromTimedWireframeResetTrigger()
    {
        if (!timedWireframeTriggerSubscribed || timedWireframeResetTrigger == null)
        {
            timedWireframeTriggerSubscribed = false;
            return;
        }

        timedWireframeResetTrigger.OnTriggerEnterEvent -= HandleTimedWireframeTriggerEnter;
        timedWireframeResetTrigger.OnTriggerExitEvent -= HandleTimedWireframeTriggerExit;
        timedWireframeTriggerSubscribed = false;
    }

    /// <summary>
    /// Only tagged Player colliders count. The first one inside restarts the timer and pauses it;
    /// later ones only re-evaluate the pause.
    /// </summary>
    private void HandleTimedWireframeTriggerEnter(Collider other)
    {
        if (!enableTimedWireframeVisibility || !timedWireframeOwnerIntegrationActive || !HasLocalOwnership() || other == null || !other.CompareTag("Player"))
        {
            return;
        }

        bool wasOccupied = timedWireframeOwnerPlayerCollidersInside.Count > 0;
        if (timedWireframeOwnerPlayerCollidersInside.Add(other) && !wasOccupied)
        {
            // First tagged player collider from this local owner: restart the close
            // countdown and keep it paused for the whole time the player remains here.
            RestartAndPauseTimedWireframeTimerForOwner();
        }
        else
        {
            RefreshTimedWireframeTimerPauseState();
        }
    }

    /// <summary>
    /// Removing one collider may leave others inside; the refresh decides whether the pause
    /// continues.
    /// </summary>
    private void HandleTimedWireframeTriggerExit(Collider other)
    {
        if (!enableTimedWireframeVisibility || !timedWireframeOwnerIntegrationActive || !HasLocalOwnership() || other == null || !other.CompareTag("Player"))
        {
            return;
        }

        timedWireframeOwnerPlayerCollidersInside.Remove(other);
        RefreshTimedWireframeTimerPauseState();
    }

    /// <summary>
    /// Restarts the countdown and pauses it right away, so the full time remains once every holding
    /// condition has cleared.
    /// </summary>
    private void RestartAndPauseTimedWireframeTimerForOwner()
    {
        if (!enableTimedWireframeVisibility || !timedWireframeOwnerIntegrationActive || !HasLocalOwnership() || timedWireframeVisibilityController == null)
        {
            return;
        }

        timedWireframeVisibilityController.ResetTimer();
        timedWireframeVisibilityController.PauseTimer();
        timedWireframePauseApplied = true;
        UpdateTimedWireframeTimerProgressImage(force: true);
    }

    /// <summary>
    /// Keeps the timer paused while any corner handle is held or a tracked player is inside;
    /// otherwise releases the pause request.
    /// </summary>
    private void RefreshTimedWireframeTimerPauseState()
    {
        if (!enableTimedWireframeVisibility)
        {
            ReleaseTimedWireframePauseRequest();
            return;
        }

        if (!timedWireframeOwnerIntegrationActive || !HasLocalOwnership())
        {
            timedWireframePauseApplied = false;
            return;
        }

        if (timedWireframeVisibilityController == null)
        {
            return;
        }

        RemoveInvalidTimedWireframeOwnerPlayerColliders();

        // Holding any corner handle, or a tagged player still inside the reset trigger,
        // keeps the wireframe open. This owner-local state never enters StreamWrite.
        bool shouldPauseForCornerHandles = IsAnyCornerHandleActuallyHeld();
        bool shouldPauseForOwnerInside = timedWireframeOwnerPlayerCollidersInside.Count > 0;

        if (shouldPauseForCornerHandles || shouldPauseForOwnerInside)
        {
            timedWireframeVisibilityController.PauseTimer();
            timedWireframePauseApplied = true;
            return;
        }

        ReleaseTimedWireframePauseRequest();
    }

    /// <summary>
    /// Does nothing unless this component holds a pause. On release it resumes the timer, or keeps
    /// it paused while the bubble itself is still held.
    /// </summary>
    private void ReleaseTimedWireframePauseRequest()
    {
        if (!timedWireframePauseApplied)
        {
            return;
        }

        if (!HasLocalOwnership())
        {
            timedWireframePauseApplied = false;
            return;
        }

        if (timedWireframeVisibilityController != null)
        {
            if (IsSelectionBubbleActuallyGrabbed())
            {
                // While the SelectionBubble is actively held, keep the timer paused.
                timedWireframeVisibilityController.PauseTimer();
            }
            else
            {
                timedWireframeVisibilityController.ResumeTimer();
            }
        }

        timedWireframePauseApplied = false;
    }

    /// <summary>
    /// Also counts handles held without an accepted drag, such as a rejected grab waiting for its
    /// forced release.
    /// </summary>
    private bool IsAnyCornerHandleActuallyHeld()
    {
        if (!HasLocalOwnership())
        {
            return false;
        }

        if (activeHandle != null)
        {
            return true;
        }

        if (cornerHandles == null)
        {
            return false;
        }

        foreach (CornerHandle handle in cornerHandles)
        {
            if (handle == null || handle.grabbable == null)
            {
                continue;
            }

            if (handle.grabbable.HeldCount(true, true, true) > 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Removal is done in a second pass, because a HashSet cannot be changed while it is being
    /// enumerated.
    /// </summary>
    private void RemoveInvalidTimedWireframeOwnerPlayerColliders()
    {
        if (timedWireframeOwnerPlayerCollidersInside.Count == 0)
        {
            return;
        }

        invalidTimedWireframeOwnerPlayerColliders.Clear();

        foreach (Collider playerCollider in timedWireframeOwnerPlayerCollidersInside)
        {
            if (playerCollider == null || !playerCollider.enabled || !playerCollider.gameObject.activeInHierarchy)
            {
                invalidTimedWireframeOwnerPlayerColliders.Add(playerCollider);
            }
        }

        foreach (Collider playerCollider in invalidTimedWireframeOwnerPlayerColliders)
        {
            // A disabled or destroyed collider may not deliver a matching OnTriggerExit.
            timedWireframeOwnerPlayerCollidersInside.Remove(playerCollider);
        }

        invalidTimedWireframeOwnerPlayerColliders.Clear();
    }

    /// <summary>
    /// Example: an initial cube 1 wide and a trigger 3 wide give padding 1 per side; the offset
    /// keeps any authored shift between trigger center and cube center.
    /// </summary>
    private void CacheTimedWireframeResetTriggerGeometry()
    {
        timedWireframeTriggerGeometryCached = false;

        if (!enableTimedWireframeVisibility || timedWireframeResetTriggerCollider == null)
        {
            return;
        }

        // Snapshot the authored fixed distance between the initial cube's outer edge
        // and the reset-trigger edge on each local axis. Resizing preserves these
        // distances on both sides of every axis.
        Vector3 initialRootLocalSize = MakePositive(LocalSize, 0.0001f);
        Vector3 initialTriggerRootLocalCenter;
        Vector3 initialTriggerRootLocalSize;
        GetBoxColliderRootLocalGeometry(
            timedWireframeResetTriggerCollider,
            out initialTriggerRootLocalCenter,
            out initialTriggerRootLocalSize);

        timedWireframeTriggerEdgePadding = (initialTriggerRootLocalSize - initialRootLocalSize) * 0.5f;
        timedWireframeTriggerCenterOffset = initialTriggerRootLocalCenter - LocalCenter;
        timedWireframeTriggerGeometryCached = true;

        if (Quaternion.Angle(timedWireframeResetTriggerCollider.transform.rotation, transform.rotation) > RemoteRecenterRotationTolerance)
        {
            Debug.LogWarning(
                "Timed wireframe reset trigger '" + timedWireframeResetTriggerCollider.name
                + "' is rotated relative to '" + name
                + "'. Keep its axes aligned with the ResizableWireCube for exact fitting.",
                timedWireframeResetTriggerCollider);
        }
    }

    /// <summary>
    /// Example: with padding 1, a cube grown to 4 on an axis gets a trigger 6 wide, centered at the
    /// cube center plus the cached offset. It runs only on the owner.
    /// </summary>
    private void UpdateTimedWireframeResetTriggerCollider()
    {
        if (!enableTimedWireframeVisibility || !HasLocalOwnership() || timedWireframeResetTriggerCollider == null)
        {
            return;
        }

        if (!timedWireframeTriggerGeometryCached)
        {
            CacheTimedWireframeResetTriggerGeometry();
            if (!timedWireframeTriggerGeometryCached)
            {
                return;
            }
        }

        Vector3 minimumSize = MakePositive(LocalSize, 0.0001f);
        Vector3 maximumSize = MakePositive(minimumSize + timedWireframeTriggerEdgePadding * 2f, 0.0001f);
        Vector3 rootLocalCenter = LocalCenter + timedWireframeTriggerCenterOffset;

        SetBoxColliderFromRootLocalGeometry(
            timedWireframeResetTriggerCollider,
            rootLocalCenter,
            maximumSize);
    }

    /// <summary>
    /// Expresses a BoxCollider's center and size in cube-root space by carrying each scaled local
    /// axis through both transforms. Example: a child at scale (2,1,1) with size (1,1,1) under an
    /// unscaled root gives size (2,1,1). The result is exact only when the axes line up.
    /// </summary>
    private void GetBoxColliderRootLocalGeometry(
        BoxCollider boxCollider,
        out Vector3 rootLocalCenter,
        out Vector3 rootLocalSize)
    {
        Transform colliderTransform = boxCollider.transform;

        rootLocalCenter = transform.InverseTransformPoint(colliderTransform.TransformPoint(boxCollider.center));

        Vector3 scaledXAxis = transform.InverseTransformVector(colliderTransform.TransformVector(Vector3.right * boxCollider.size.x));
        Vector3 scaledYAxis = transform.InverseTransformVector(colliderTransform.TransformVector(Vector3.up * boxCollider.size.y));
        Vector3 scaledZAxis = transform.InverseTransformVector(colliderTransform.TransformVector(Vector3.forward * boxCollider.size.z));

        // Keep the stored size positive, including any local mirroring.
        rootLocalSize = new Vector3(
            Mathf.Abs(scaledXAxis.x),
            Mathf.Abs(scaledYAxis.y),
            Mathf.Abs(scaledZAxis.z));
    }

    /// <summary>
    /// The inverse of GetBoxColliderRootLocalGeometry: it converts root-local geometry into the
    /// collider's own space, with each size component floored at 0.0001.
    /// </summary>
    private void SetBoxColliderFromRootLocalGeometry(
        BoxCollider boxCollider,
        Vector3 rootLocalCenter,
        Vector3 rootLocalSize)
    {
        Transform colliderTransform = boxCollider.transform;

        boxCollider.center = colliderTransform.InverseTransformPoint(
            transform.TransformPoint(rootLocalCenter));

        Vector3 localXAxis = colliderTransform.InverseTransformVector(transform.TransformVector(Vector3.right * rootLocalSize.x));
        Vector3 localYAxis = colliderTransform.InverseTransformVector(transform.TransformVector(Vector3.up * rootLocalSize.y));
        Vector3 localZAxis = colliderTransform.InverseTransformVector(transform.TransformVector(Vector3.forward * rootLocalSize.z));

        // BoxCollider size components must be non-negative.
        boxCollider.size = new Vector3(
            Mathf.Max(0.0001f, Mathf.Abs(localXAxis.x)),
            Mathf.Max(0.0001f, Mathf.Abs(localYAxis.y)),
            Mathf.Max(0.0001f, Mathf.Abs(localZAxis.z)));
    }

    private static Vector3 DivideComponents(Vector3 numerator, Vector3 denominator, float fallback)
    {
        return new Vector3(
            Mathf.Abs(denominator.x) > Mathf.Epsilon ? numerator.x / denominator.x : fallback,
            Mathf.Abs(denominator.y) > Mathf.Epsilon ? numerator.y / denominator.y : fallback,
            Mathf.Abs(denominator.z) > Mathf.Epsilon ? numerator.z / denominator.z : fallback);
    }


    /// <summary>
    /// The toggle state is set even when the fill is off, so the network flag and later enables
    /// start from the Inspector value. Toggle scale references are taken from the initial bounds.
    /// </summary>
    private void InitializeFillFeature()
    {
        fillToggleState = fillToggleStartsOn;

        if (!enableFill)
        {
            return;
        }

        CacheFillMeshBounds();
        CacheFillMeshRendererState();

        if (enableFillToggle)
        {
            CacheFillToggleScaleReference();

            if (fillToggle != null)
            {
                fillToggleInitialInteractable = fillToggle.interactable;
                fillToggleInitialInteractableCached = true;

                // Set without notify and guarded, so the initial state does not go through
                // HandleFillToggleChanged.
                applyingFillToggleState = true;
                fillToggle.SetIsOnWithoutNotify(fillToggleState);
                applyingFillToggleState = false;
            }
        }

        ApplyFillVisibility();
        UpdateFillAndToggleTransforms();
    }

    /// <summary>
    /// Listens only when both fill features are on and the toggle is assigned, at most once at a
    /// time.
    /// </summary>
    private void SubscribeToFillToggle()
    {
        if (!enableFill || !enableFillToggle || fillToggleSubscribed || fillToggle == null)
        {
            return;
        }

        fillToggle.onValueChanged.AddListener(HandleFillToggleChanged);
        fillToggleSubscribed = true;
    }

    private void UnsubscribeFromFillToggle()
    {
        if (!fillToggleSubscribed || fillToggle == null)
        {
            fillToggleSubscribed = false;
            return;
        }

        fillToggle.onValueChanged.RemoveListener(HandleFillToggleChanged);
        fillToggleSubscribed = false;
    }

    /// <summary>
    /// Accepts clicks only from the owner. A non-owner's toggle is set back silently to the
    /// networked state.
    /// </summary>
    private void HandleFillToggleChanged(bool isOn)
    {
        if (applyingFillToggleState || !enableFill || !enableFillToggle)
        {
            return;
        }

        if (!HasLocalOwnership())
        {
            applyingFillToggleState = true;
            fillToggle.SetIsOnWithoutNotify(fillToggleState);
            applyingFillToggleState = false;
            return;
        }

        ApplyFillToggleState(isOn, false);
    }

    /// <summary>
    /// Always records the state, so StreamWrite sends it; the toggle is updated without notify only
    /// when the new value came from the network.
    /// </summary>
    private void ApplyFillToggleState(bool isOn, bool updateToggleWithoutNotify)
    {
        fillToggleState = isOn;

        if (!enableFill || !enableFillToggle)
        {
            return;
        }

        if (updateToggleWithoutNotify && fillToggle != null && fillToggle.isOn != isOn)
        {
            applyingFillToggleState = true;
            fillToggle.SetIsOnWithoutNotify(isOn);
            applyingFillToggleState = false;
        }

        ApplyFillVisibility();
    }

    /// <summary>
    /// Shows the fill when toggling is off or the toggle is OFF. In renderer mode the object stays
    /// active and only its MeshRenderer changes; if no MeshRenderer exists, it falls back to
    /// toggling the object.
    /// </summary>
    private void ApplyFillVisibility()
    {
        if (!enableFill || fillObject == null)
        {
            return;
        }

        bool shouldShowFill = !enableFillToggle || !fillToggleState;

        if (disableFillMeshRendererInsteadOfObject)
        {
            if (!fillObject.activeSelf)
            {
                fillObject.SetActive(true);
            }

            if (!fillMeshRendererInitialEnabledCached || fillMeshRenderer == null)
            {
                CacheFillMeshRendererState();
            }

            if (fillMeshRenderer != null)
            {
                // A renderer that was authored disabled stays disabled even while the fill is
                // shown.
                bool shouldEnableRenderer = shouldShowFill && fillMeshRendererInitialEnabled;
                if (fillMeshRenderer.enabled != shouldEnableRenderer)
                {
                    fillMeshRenderer.enabled = shouldEnableRenderer;
                }

                return;
            }

            if (!fillMeshRendererMissingWarningLogged)
            {
                Debug.LogWarning(
                    "Fill renderer toggling is enabled on '" + name + "', but the fill object '" + fillObject.name + "' has no MeshRenderer. Falling back to toggling the fill GameObject.",
                    fillObject);
                fillMeshRendererMissingWarningLogged = true;
            }
        }
        else if (fillMeshRendererInitialEnabledCached && fillMeshRenderer != null)
        {
            if (fillMeshRenderer.enabled != fillMeshRendererInitialEnabled)
            {
                fillMeshRenderer.enabled = fillMeshRendererInitialEnabled;
            }
        }

        if (fillObject.activeSelf != shouldShowFill)
        {
            fillObject.SetActive(shouldShowFill);
        }
    }

    /// <summary>
    /// Records the renderer's authored enabled state once per renderer; the missing-renderer
    /// warning can fire again once a renderer is found.
    /// </summary>
    private void CacheFillMeshRendererState()
    {
        if (fillObject == null)
        {
            fillMeshRenderer = null;
            fillMeshRendererInitialEnabledCached = false;
            return;
        }

        MeshRenderer cachedRenderer = fillObject.GetComponent<MeshRenderer>();
        if (cachedRenderer == null)
        {
            fillMeshRenderer = null;
            fillMeshRendererInitialEnabledCached = false;
            return;
        }

        if (fillMeshRenderer == cachedRenderer && fillMeshRendererInitialEnabledCached)
        {
            return;
        }

        fillMeshRenderer = cachedRenderer;
        fillMeshRendererInitialEnabled = fillMeshRenderer.enabled;
        fillMeshRendererInitialEnabledCached = true;
        fillMeshRendererMissingWarningLogged = false;
    }

    /// <summary>
    /// Non-owners cannot click the toggle; owners get the authored interactable value back.
    /// </summary>
    private void RefreshFillToggleInteractability(bool localPlayerOwnsCube)
    {
        if (!enableFill || !enableFillToggle || fillToggle == null)
        {
            return;
        }

        if (!fillToggleInitialInteractableCached)
        {
            fillToggleInitialInteractable = fillToggle.interactable;
            fillToggleInitialInteractableCached = true;
        }

        fillToggle.interactable = localPlayerOwnsCube && fillToggleInitialInteractable;
    }
    /// <summary>
    /// Sizes are floored at 0.0001, so the scale division in UpdateFillTransform never divides by
    /// zero.
    /// </summary>
    private void CacheFillMeshBounds()
    {
        fillMeshBoundsCenter = Vector3.zero;
        fillMeshBoundsSize = Vector3.one;

        if (fillObject == null)
        {
            return;
        }

        MeshFilter meshFilter = fillObject.GetComponent<MeshFilter>();
        if (meshFilter == null || meshFilter.sharedMesh == null)
        {
            return;
        }

        Bounds bounds = meshFilter.sharedMesh.bounds;
        fillMeshBoundsCenter = bounds.center;
        fillMeshBoundsSize = new Vector3(
            Mathf.Max(Mathf.Abs(bounds.size.x), 0.0001f),
            Mathf.Max(Mathf.Abs(bounds.size.y), 0.0001f),
            Mathf.Max(Mathf.Abs(bounds.size.z), 0.0001f));
    }

    private void UpdateFillAndToggleTransforms()
    {
        if (!enableFill)
        {
            return;
        }

        UpdateFillTransform();

        if (enableFillToggle)
        {
            UpdateFillToggleTransform();
        }
    }

    /// <summary>
    /// Maps the mesh bounds onto the cube bounds. Example: unit mesh centered at the origin and
    /// cube size (2,1,3) at center (0,0.5,0) give scale (2,1,3) and local position (0,0.5,0); a
    /// mesh centered at (0,0.5,0) would be shifted down by its scaled center.
    /// </summary>
    private void UpdateFillTransform()
    {
        if (fillObject == null)
        {
            return;
        }

        Transform fillTransform = fillObject.transform;
        Vector3 fillScale = DivideComponents(LocalSize, fillMeshBoundsSize);
        Vector3 fillLocalPosition = LocalCenter - Vector3.Scale(fillMeshBoundsCenter, fillScale);

        if (fillTransform.parent == transform)
        {
            fillTransform.localPosition = fillLocalPosition;
            fillTransform.localRotation = Quaternion.identity;
            fillTransform.localScale = fillScale;
            return;
        }

        // Non-child hierarchies cannot directly receive local cube scale. Approximate
        // the same visual bounds by applying the parent's inverse world scale.
        Vector3 desiredWorldPosition = transform.TransformPoint(fillLocalPosition);
        Quaternion desiredWorldRotation = transform.rotation;
        // The world scale is the root-local fill scale times the root's absolute lossy scale.
        Vector3 desiredWorldScale = Vector3.Scale(fillScale, AbsVector3(transform.lossyScale));

        fillTransform.SetPositionAndRotation(desiredWorldPosition, desiredWorldRotation);
        SetApproximateWorldScale(fillTransform, desiredWorldScale);
    }

    /// <summary>
    /// Records the toggle's scales and the cube volume at setup; later sizes are scaled against
    /// these references.
    /// </summary>
    private void CacheFillToggleScaleReference()
    {
        fillToggleScaleReferenceCached = false;

        if (!enableFill || !enableFillToggle || fillToggle == null)
        {
            return;
        }

        // Preserve the prefab's intended Toggle-to-cube volume ratio.
        Transform toggleTransform = fillToggle.transform;
        fillToggleReferenceLocalScale = toggleTransform.localScale;
        fillToggleReferenceWorldScale = AbsVector3(toggleTransform.lossyScale);
        fillToggleReferenceLocalVolume = Mathf.Max(GetLocalCubeVolume(), 0.000000001f);
        fillToggleReferenceWorldVolume = Mathf.Max(GetWorldCubeVolume(), 0.000000001f);
        fillToggleScaleReferenceCached = true;
    }

    /// <summary>
    /// Keeps the toggle above the top face and scales it by the cube root of the world-volume
    /// ratio, clamped between the two multipliers. Only position and scale are changed.
    /// </summary>
    private void UpdateFillToggleTransform()
    {
        if (!enableFill || !enableFillToggle || fillToggle == null)
        {
            return;
        }

        if (!fillToggleScaleReferenceCached)
        {
            CacheFillToggleScaleReference();
            if (!fillToggleScaleReferenceCached)
            {
                return;
            }
        }

        Transform toggleTransform = fillToggle.transform;
        // Example: a cube with 8 times the reference volume gives a factor of 2; with the default
        // limits of 0.5 and 2, a 64-fold volume still gives 2.
        float scaleFactor = Mathf.Clamp(
            GetVolumeLinearScaleFactor(GetWorldCubeVolume(), fillToggleReferenceWorldVolume),
            fillToggleMinimumScaleMultiplier,
            Mathf.Max(fillToggleMinimumScaleMultiplier, fillToggleMaximumScaleMultiplier));

        Vector3 desiredWorldScale = fillToggleReferenceWorldScale * scaleFactor;

        if (toggleTransform.parent == transform)
        {
            toggleTransform.localPosition = GetFillToggleRootLocalPosition();
            toggleTransform.localScale = DivideComponents(desiredWorldScale, AbsVector3(transform.lossyScale));
            return;
        }

        toggleTransform.position = transform.TransformPoint(GetFillToggleRootLocalPosition());
        SetApproximateWorldScale(toggleTransform, desiredWorldScale);
    }

    /// <summary>
    /// Example: center (0,0.5,0), localMax.y 1 and offset (0,1,0) give (0,2,0).
    /// </summary>
    private Vector3 GetFillToggleRootLocalPosition()
    {
        Vector3 rootLocalCenter = LocalCenter;
        Vector3 topFaceCenter = new Vector3(rootLocalCenter.x, localMax.y, rootLocalCenter.z);
        return topFaceCenter + fillToggleTopLocalOffset;
    }

    private float GetLocalCubeVolume()
    {
        Vector3 localSize = AbsVector3(LocalSize);
        return localSize.x * localSize.y * localSize.z;
    }

    /// <summary>
    /// Includes the root's lossy scale, so scaling the hierarchy also scales the toggle. Example:
    /// size (2,1,1) under scale 2 gives 16.
    /// </summary>
    private float GetWorldCubeVolume()
    {
        Vector3 localSize = AbsVector3(LocalSize);
        Vector3 rootScale = AbsVector3(transform.lossyScale);
        return localSize.x * localSize.y * localSize.z * rootScale.x * rootScale.y * rootScale.z;
    }

    /// <summary>
    /// A reference at or below 1e-9 gives 1, meaning no scaling.
    /// </summary>
    private static float GetVolumeLinearScaleFactor(float currentVolume, float referenceVolume)
    {
        if (referenceVolume <= 0.000000001f)
        {
            return 1f;
        }

        return Mathf.Pow(Mathf.Max(currentVolume, 0.000000001f) / referenceVolume, 1f / 3f);
    }

    /// <summary>
    /// Divides the desired world scale by the parent's absolute lossy scale, ignoring rotation;
    /// with no parent the local scale is the world scale.
    /// </summary>
    private static void SetApproximateWorldScale(Transform target, Vector3 desiredWorldScale)
    {
        if (target == null)
        {
            return;
        }

        Transform parent = target.parent;
        if (parent == null)
        {
            target.localScale = desiredWorldScale;
            return;
        }

        target.localScale = DivideComponents(desiredWorldScale, AbsVector3(parent.lossyScale));
    }

    /// <summary>
    /// A near-zero denominator passes the numerator through unchanged instead of dividing.
    /// </summary>
    private static Vector3 DivideComponents(Vector3 numerator, Vector3 denominator)
    {
        return new Vector3(
            Mathf.Abs(denominator.x) > 0.000001f ? numerator.x / denominator.x : numerator.x,
            Mathf.Abs(denominator.y) > 0.000001f ? numerator.y / denominator.y : numerator.y,
            Mathf.Abs(denominator.z) > 0.000001f ? numerator.z / denominator.z : numerator.z);
    }

    private static Vector3 AbsVector3(Vector3 value)
    {
        return new Vector3(Mathf.Abs(value.x), Mathf.Abs(value.y), Mathf.Abs(value.z));
    }


    /// <summary>
    /// Runs once; later ownership changes never overwrite the captured authored values.
    /// </summary>
    private void CacheLocalResizeAudioState()
    {
        if (localResizeAudioStateCached || localResizeAudioSource == null)
        {
            return;
        }

        localResizeAudioInitialMute = localResizeAudioSource.mute;
        localResizeAudioInitialEnabled = localResizeAudioSource.enabled;
        localResizeAudioInitialPlayOnAwake = localResizeAudioSource.playOnAwake;
        localResizeAudioStateCached = true;
    }

    /// <summary>
    /// Play-on-awake is always switched off. Owners get the authored enabled and mute settings
    /// back; non-owners are stopped and muted, so only the resizing client hears step sounds.
    /// </summary>
    private void RefreshLocalResizeAudioOwnership(bool localPlayerOwnsCube)
    {
        if (localResizeAudioSource == null)
        {
            return;
        }

        CacheLocalResizeAudioState();
        localResizeAudioSource.playOnAwake = false;

        if (localPlayerOwnsCube)
        {
            localResizeAudioSource.enabled = localResizeAudioInitialEnabled;
            // Preserve the user's Inspector choice while the local client owns
            // this cube. Ownership loss still forces mute and Stop() below.
            localResizeAudioSource.mute = localResizeAudioInitialMute;
        }
        else
        {
            localResizeAudioSource.Stop();
            localResizeAudioSource.mute = true;
        }
    }

    /// <summary>
    /// Restores every authored AudioSource setting, including playOnAwake, which ownership changes
    /// never restore.
    /// </summary>
    private void RestoreLocalResizeAudioState()
    {
        if (!localResizeAudioStateCached || localResizeAudioSource == null)
        {
            return;
        }

        localResizeAudioSource.Stop();
        localResizeAudioSource.mute = localResizeAudioInitialMute;
        localResizeAudioSource.enabled = localResizeAudioInitialEnabled;
        localResizeAudioSource.playOnAwake = localResizeAudioInitialPlayOnAwake;
    }

    /// <summary>
    /// Plays one step sound per snapped change on the resizing owner, using the step clip or else
    /// the source's clip.
    /// </summary>
    private void PlayLocalResizeAudio()
    {
        if (!HasLocalOwnership() || activeHandle == null || localResizeAudioSource == null)
        {
            return;
        }

        if (Time.unscaledTime < nextLocalResizeAudioTime)
        {
            return;
        }

        AudioClip clip = localResizeStepClip != null
            ? localResizeStepClip
            : localResizeAudioSource.clip;

        if (clip == null)
        {
            return;
        }

        // Example: an interval of 0.04 allows at most about 25 sounds per second, however many
        // grid steps a fast drag crosses.
        nextLocalResizeAudioTime = Time.unscaledTime + localResizeAudioMinimumInterval;
        localResizeAudioSource.PlayOneShot(clip, localResizeAudioVolume);
    }

    /// <summary>
    /// Updates the face lines and the volume collider, then places every corner
    /// handle on its snapped corner, optionally skipping the handle being dragged.
    /// </summary>
    private void RebuildCube(bool skipActiveHandle)
    {
        // Lines first, then the collider together with fill, trigger and sockets, then the
        // handles.
        UpdateFaceLineRenderers();
        UpdateVolumeCollider();

        if (cornerHandles == null)
        {
            return;
        }

        foreach (CornerHandle entry in cornerHandles)
        {
            if (entry == null || entry.body == null)
            {
                continue;
            }

            // Skipping the dragged handle keeps the snapped corner from pulling it out from under
            // the hand.
            if (skipActiveHandle && entry == activeHandle)
            {
                continue;
            }

            PositionHandleAtCorner(entry);
        }
    }

    /// <summary>
    /// Updates the six face LineRenderers from the current root-local bounds.
    /// </summary>
    private void UpdateFaceLineRenderers()
    {
        Vector3 minMinMin = GetCornerPosition(CornerId.MinX_MinY_MinZ);
        Vector3 maxMinMin = GetCornerPosition(CornerId.MaxX_MinY_MinZ);
        Vector3 minMaxMin = GetCornerPosition(CornerId.MinX_MaxY_MinZ);
        Vector3 maxMaxMin = GetCornerPosition(CornerId.MaxX_MaxY_MinZ);
        Vector3 minMinMax = GetCornerPosition(CornerId.MinX_MinY_MaxZ);
        Vector3 maxMinMax = GetCornerPosition(CornerId.MaxX_MinY_MaxZ);
        Vector3 minMaxMax = GetCornerPosition(CornerId.MinX_MaxY_MaxZ);
        Vector3 maxMaxMax = GetCornerPosition(CornerId.MaxX_MaxY_MaxZ);

        // Each face walks its four corners around its edge loop, so loop = true closes it into a
        // rectangle without any diagonals.
        SetSquare(xMinFace, minMinMin, minMinMax, minMaxMax, minMaxMin);
        SetSquare(xMaxFace, maxMinMin, maxMaxMin, maxMaxMax, maxMinMax);
        SetSquare(yMinFace, minMinMin, maxMinMin, maxMinMax, minMinMax);
        SetSquare(yMaxFace, minMaxMin, minMaxMax, maxMaxMax, maxMaxMin);
        SetSquare(zMinFace, minMinMin, minMaxMin, maxMaxMin, maxMinMin);
        SetSquare(zMaxFace, minMinMax, maxMinMax, maxMaxMax, minMaxMax);
    }

    private void SetSquare(
        LineRenderer lineRenderer,
        Vector3 pointA,
        Vector3 pointB,
        Vector3 pointC,
        Vector3 pointD)
    {
        if (lineRenderer == null)
        {
            return;
        }

        lineRenderer.loop = true;
        lineRenderer.positionCount = 4;
        lineRenderer.SetPosition(0, ConvertRootLocalPointForLine(lineRenderer, pointA));
        lineRenderer.SetPosition(1, ConvertRootLocalPointForLine(lineRenderer, pointB));
        lineRenderer.SetPosition(2, ConvertRootLocalPointForLine(lineRenderer, pointC));
        lineRenderer.SetPosition(3, ConvertRootLocalPointForLine(lineRenderer, pointD));
    }

    /// <summary>
    /// Converts a root-local point into the space used by the given LineRenderer,
    /// which may be world space or its own local space.
    /// </summary>
    private Vector3 ConvertRootLocalPointForLine(LineRenderer lineRenderer, Vector3 rootLocalPoint)
    {
        Vector3 worldPoint = transform.TransformPoint(rootLocalPoint);
        return lineRenderer.useWorldSpace
            ? worldPoint
            : lineRenderer.transform.InverseTransformPoint(worldPoint);
    }

    /// <summary>
    /// Fits the fill, the volume collider, the owner's reset trigger and the
    /// color sockets to the current localMin/localMax.
    /// </summary>
    private void UpdateVolumeCollider()
    {
        UpdateFillAndToggleTransforms();

        if (volumeCollider != null)
        {
            SetBoxColliderFromRootLocalGeometry(volumeCollider, LocalCenter, LocalSize);
        }

        UpdateTimedWireframeResetTriggerCollider();
        UpdatePelvotiaColorSocketPositions();
    }

    /// <summary>
    /// Writes the pose to both the Rigidbody and its Transform, so physics and rendering agree at
    /// once; callers run Physics.SyncTransforms when they need the collider updated immediately.
    /// </summary>
    private void PositionHandleAtCorner(CornerHandle handle)
    {
        if (handle == null || handle.body == null)
        {
            return;
        }

        Vector3 localPosition = GetCornerPosition(handle.corner);
        Vector3 worldPosition = transform.TransformPoint(localPosition);
        Quaternion worldRotation = transform.rotation * handle.rootRelativeRotation;

        handle.body.position = worldPosition;
        handle.body.rotation = worldRotation;
        handle.body.transform.SetPositionAndRotation(worldPosition, worldRotation);
    }

    /// <summary>
    /// Clears velocities before the mode change, so a body made dynamic does not start out moving
    /// and one made kinematic keeps no leftover motion.
    /// </summary>
    private void SetHandleKinematic(CornerHandle handle, bool isKinematic)
    {
        if (handle == null || handle.body == null)
        {
            return;
        }

        StopRigidbody(handle.body);
        handle.body.useGravity = false;
        handle.body.isKinematic = isKinematic;
    }

    /// <summary>
    /// Saves every handle's enabled state, the grabbed one included, so the restore puts them all
    /// back exactly.
    /// </summary>
    private void SaveAndDisableOtherHandleGrabbables(CornerHandle exception)
    {
        grabbableEnabledBeforeResize.Clear();

        if (cornerHandles == null)
        {
            return;
        }

        foreach (CornerHandle entry in cornerHandles)
        {
            if (entry == null || entry.grabbable == null)
            {
                continue;
            }

            grabbableEnabledBeforeResize[entry.grabbable] = entry.grabbable.enabled;

            if (disableOtherHandlesWhileResizing && entry != exception)
            {
                entry.grabbable.enabled = false;
            }
        }
    }

    /// <summary>
    /// Skips grabbables destroyed in the meantime, then empties the map, so a second restore does
    /// nothing.
    /// </summary>
    private void RestoreHandleGrabbableStates()
    {
        foreach (KeyValuePair<Grabbable, bool> state in grabbableEnabledBeforeResize)
        {
            if (state.Key != null)
            {
                state.Key.enabled = state.Value;
            }
        }

        grabbableEnabledBeforeResize.Clear();
    }

    /// <summary>
    /// Moves the volume collider, the grabbed body, its grabbable object and every collider object
    /// under the body onto the single selected layer, recording each original layer.
    /// </summary>
    private void ApplyResizeInteractionLayer(CornerHandle grabbedHandle)
    {
        // Defensive recovery in case Grab and Release events arrive in an unusual order.
        RestoreResizeInteractionLayers();

        if (!TryGetSingleLayer(resizeInteractionLayer, out int grabbedLayer))
        {
            Debug.LogWarning("Resize Interaction Layer must have exactly one layer selected. No resize layers were changed.", this);
            return;
        }

        // The volume collider and the grabbed corner body must share the resize layer.
        if (volumeCollider != null)
        {
            AddResizeLayerTarget(volumeCollider.gameObject, grabbedLayer);
        }

        if (grabbedHandle == null || grabbedHandle.body == null)
        {
            return;
        }

        AddResizeLayerTarget(grabbedHandle.body.gameObject, grabbedLayer);

        if (grabbedHandle.grabbable != null)
        {
            AddResizeLayerTarget(grabbedHandle.grabbable.gameObject, grabbedLayer);
        }

        handleColliderBuffer.Clear();
        grabbedHandle.body.GetComponentsInChildren<Collider>(true, handleColliderBuffer);

        for (int colliderIndex = 0; colliderIndex < handleColliderBuffer.Count; colliderIndex++)
        {
            Collider handleCollider = handleColliderBuffer[colliderIndex];
            if (handleCollider == null)
            {
                continue;
            }

            AddResizeLayerTarget(handleCollider.gameObject, grabbedLayer);
        }

        handleColliderBuffer.Clear();
    }

    /// <summary>
    /// An object is recorded only once, so its true original layer is the one restored.
    /// </summary>
    private void AddResizeLayerTarget(GameObject target, int grabbedLayer)
    {
        if (target == null)
        {
            return;
        }

        // A GameObject can appear once even if it contains multiple Colliders.
        for (int i = 0; i < resizeLayerRestoreStates.Count; i++)
        {
            if (resizeLayerRestoreStates[i].gameObject == target)
            {
                return;
            }
        }

        resizeLayerRestoreStates.Add(new LayerRestoreState
        {
            gameObject = target,
            originalLayer = target.layer
        });

        target.layer = grabbedLayer;
    }

    /// <summary>
    /// Accepts a mask with exactly one bit set and returns that bit's index. Example: value 256
    /// passes the power-of-two test (256 &amp; 255 = 0) and shifts down to layer 8; value 12 fails
    /// because 12 &amp; 11 = 8.
    /// </summary>
    private static bool TryGetSingleLayer(LayerMask layerMask, out int layer)
    {
        uint value = (uint)layerMask.value;
        if (value == 0 || (value & (value - 1)) != 0)
        {
            layer = 0;
            return false;
        }

        layer = 0;
        while ((value >>= 1) != 0)
        {
            layer++;
        }

        return true;
    }

    /// <summary>
    /// Restores in reverse order of recording, skipping destroyed objects.
    /// </summary>
    private void RestoreResizeInteractionLayers()
    {
        for (int i = resizeLayerRestoreStates.Count - 1; i >= 0; i--)
        {
            LayerRestoreState restoreState = resizeLayerRestoreStates[i];
            if (restoreState.gameObject != null)
            {
                restoreState.gameObject.layer = restoreState.originalLayer;
            }
        }

        resizeLayerRestoreStates.Clear();
    }

    /// <summary>
    /// The owner draws from its own drag state; non-owners draw from the last received remote
    /// state.
    /// </summary>
    private void UpdateEnergyFlowLines()
    {
        if (HasLocalOwnership())
        {
            bool isResizing = activeHandle != null;
            CornerId grabbedCorner = isResizing ? activeHandle.corner : CornerId.MinX_MinY_MinZ;
            UpdateEnergyFlowLinesFromState(isResizing, grabbedCorner, GetActiveAxisMask());
            return;
        }

        UpdateEnergyFlowLinesFromState(remoteIsResizing, remoteActiveCorner, remoteActiveAxisMask);
    }

    /// <summary>
    /// Draws one line from the grabbed corner to each of its three neighbours. With
    /// showOnlyActiveEnergyAxes on, each line appears only once its axis bit is set.
    /// </summary>
    private void UpdateEnergyFlowLinesFromState(
        bool isResizing,
        CornerId grabbedCorner,
        int activeAxisMask)
    {
        if (!showEnergyFlowOverlays || !isResizing)
        {
            SetEnergyFlowEnabled(false);
            return;
        }

        // Example: grabbed corner 5 (MaxX_MinY_MaxZ) gives X neighbour 4, Y neighbour 7 and Z
        // neighbour 1.
        CornerId cornerOnX = grabbedCorner ^ CornerId.MaxX_MinY_MinZ;
        CornerId cornerOnY = grabbedCorner ^ CornerId.MinX_MaxY_MinZ;
        CornerId cornerOnZ = grabbedCorner ^ CornerId.MinX_MinY_MaxZ;

        Vector3 grabbedPosition = GetCornerPosition(grabbedCorner);

        SetEnergyLine(energyEdgeX, grabbedPosition, GetCornerPosition(cornerOnX));
        SetEnergyLine(energyEdgeY, grabbedPosition, GetCornerPosition(cornerOnY));
        SetEnergyLine(energyEdgeZ, grabbedPosition, GetCornerPosition(cornerOnZ));

        bool xActive = (activeAxisMask & 1) != 0;
        bool yActive = (activeAxisMask & 2) != 0;
        bool zActive = (activeAxisMask & 4) != 0;

        SetEnergyLineEnabled(energyEdgeX, (!showOnlyActiveEnergyAxes) || xActive);
        SetEnergyLineEnabled(energyEdgeY, (!showOnlyActiveEnergyAxes) || yActive);
        SetEnergyLineEnabled(energyEdgeZ, (!showOnlyActiveEnergyAxes) || zActive);
    }

    /// <summary>
    /// X = 1, Y = 2, Z = 4, the same three bits StreamWrite places at flag bits 2-4.
    /// </summary>
    private int GetActiveAxisMask()
    {
        int activeAxisMask = 0;

        if (xAxisActive)
        {
            activeAxisMask |= 1;
        }

        if (yAxisActive)
        {
            activeAxisMask |= 2;
        }

        if (zAxisActive)
        {
            activeAxisMask |= 4;
        }

        return activeAxisMask;
    }

    private void SetEnergyLine(LineRenderer lineRenderer, Vector3 startRootLocalPosition, Vector3 endRootLocalPosition)
    {
        if (lineRenderer == null)
        {
            return;
        }

        lineRenderer.loop = false;
        lineRenderer.positionCount = 2;
        lineRenderer.SetPosition(0, ConvertRootLocalPointForLine(lineRenderer, startRootLocalPosition));
        lineRenderer.SetPosition(1, ConvertRootLocalPointForLine(lineRenderer, endRootLocalPosition));
    }

    private void SetEnergyFlowEnabled(bool enabled)
    {
        SetEnergyLineEnabled(energyEdgeX, enabled);
        SetEnergyLineEnabled(energyEdgeY, enabled);
        SetEnergyLineEnabled(energyEdgeZ, enabled);
    }

    private static void SetEnergyLineEnabled(LineRenderer lineRenderer, bool enabled)
    {
        if (lineRenderer != null)
        {
            lineRenderer.enabled = enabled;
        }
    }

    /// <summary>
    /// Picks min or max on each axis from the corner's bits; example: corner 3 gives (localMax.x,
    /// localMax.y, localMin.z).
    /// </summary>
    private Vector3 GetCornerPosition(CornerId corner)
    {
        GetCornerSides(corner, out bool maxX, out bool maxY, out bool maxZ);
        return new Vector3(
            maxX ? localMax.x : localMin.x,
            maxY ? localMax.y : localMin.y,
            maxZ ? localMax.z : localMin.z);
    }

    private void ResetActiveAxes()
    {
        lockedSingleAxis = ResizeAxis.None;
        xAxisActive = false;
        yAxisActive = false;
        zAxisActive = false;
    }

    /// <summary>
    /// SingleAxis mode keeps exactly one flag set, so the network mask and energy lines show just
    /// the committed axis.
    /// </summary>
    private void SetOnlyAxisActive(ResizeAxis axis)
    {
        xAxisActive = axis == ResizeAxis.X;
        yAxisActive = axis == ResizeAxis.Y;
        zAxisActive = axis == ResizeAxis.Z;
    }

    private void CacheLineColors()
    {
        if (lineColorsCached)
        {
            return;
        }

        lineColorStates.Clear();
        CacheLineColor(xMinFace);
        CacheLineColor(xMaxFace);
        CacheLineColor(yMinFace);
        CacheLineColor(yMaxFace);
        CacheLineColor(zMinFace);
        CacheLineColor(zMaxFace);

        lineColorsCached = true;
    }

    private void CacheLineColor(LineRenderer lineRenderer)
    {
        if (lineRenderer == null)
        {
            return;
        }

        lineColorStates.Add(new LineColorState
        {
            lineRenderer = lineRenderer,
            startColor = lineRenderer.startColor,
            endColor = lineRenderer.endColor
        });
    }

    private LineRenderer GetFaceLineRenderer(CubeFace face)
    {
        switch (face)
        {
            case CubeFace.XMin:
                return xMinFace;
            case CubeFace.XMax:
                return xMaxFace;
            case CubeFace.YMin:
                return yMinFace;
            case CubeFace.YMax:
                return yMaxFace;
            case CubeFace.ZMin:
                return zMinFace;
            case CubeFace.ZMax:
                return zMaxFace;
            default:
                return null;
        }
    }

    private static CubeFace GetFace(ResizeAxis axis, bool maximumSide)
    {
        switch (axis)
        {
            case ResizeAxis.X:
                return maximumSide ? CubeFace.XMax : CubeFace.XMin;
            case ResizeAxis.Y:
                return maximumSide ? CubeFace.YMax : CubeFace.YMin;
            case ResizeAxis.Z:
                return maximumSide ? CubeFace.ZMax : CubeFace.ZMin;
            default:
                return CubeFace.None;
        }
    }

    private static bool IsMaximumSide(CornerId corner, ResizeAxis axis)
    {
        GetCornerSides(corner, out bool maxX, out bool maxY, out bool maxZ);

        switch (axis)
        {
            case ResizeAxis.X:
                return maxX;
            case ResizeAxis.Y:
                return maxY;
            case ResizeAxis.Z:
                return maxZ;
            default:
                return false;
        }
    }

    /// <summary>
    /// The decoding of CornerId: bit 0 is max X, bit 1 max Y, bit 2 max Z.
    /// </summary>
    private static void GetCornerSides(CornerId corner, out bool maxX, out bool maxY, out bool maxZ)
    {
        int value = (int)corner;
        maxX = (value & 1) != 0;
        maxY = (value & 2) != 0;
        maxZ = (value & 4) != 0;
    }

    private static float GetAxisValue(Vector3 value, ResizeAxis axis)
    {
        switch (axis)
        {
            case ResizeAxis.X:
                return value.x;
            case ResizeAxis.Y:
                return value.y;
            case ResizeAxis.Z:
                return value.z;
            default:
                return 0f;
        }
    }

    private static void SetAxisValue(ref Vector3 value, ResizeAxis axis, float axisValue)
    {
        switch (axis)
        {
            case ResizeAxis.X:
                value.x = axisValue;
                break;
            case ResizeAxis.Y:
                value.y = axisValue;
                break;
            case ResizeAxis.Z:
                value.z = axisValue;
                break;
        }
    }

    private void CacheCubeWorldPose()
    {
        previousCubeWorldPosition = transform.position;
        previousCubeWorldRotation = transform.rotation;
        previousCubeLossyScale = transform.lossyScale;
        cubeWorldPoseInitialized = true;
    }

    /// <summary>
    /// Detects changes of the cube-root transform itself since the last cached pose.
    /// </summary>
    private bool HasCubeWorldPoseChanged()
    {
        // Reports a change before any pose is cached, so the first LateUpdate redraws.
        if (!cubeWorldPoseInitialized)
        {
            return true;
        }

        // 0.0001 units of movement or scale and 0.001 degrees of rotation count as a change.
        const float positionTolerance = 0.0001f;
        const float rotationToleranceDegrees = 0.001f;

        if ((transform.position - previousCubeWorldPosition).sqrMagnitude > positionTolerance * positionTolerance)
        {
            return true;
        }

        if (Quaternion.Angle(transform.rotation, previousCubeWorldRotation) > rotationToleranceDegrees)
        {
            return true;
        }

        if ((transform.lossyScale - previousCubeLossyScale).sqrMagnitude > positionTolerance * positionTolerance)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Puts every handle except the dragged one back on its corner after the bounds or the root
    /// pose change.
    /// </summary>
    private void ReanchorIdleHandlesToCube()
    {
        if (cornerHandles == null)
        {
            return;
        }

        foreach (CornerHandle entry in cornerHandles)
        {
            if (entry == null || entry.body == null)
            {
                continue;
            }

            if (entry == activeHandle)
            {
                continue;
            }

            PositionHandleAtCorner(entry);
        }
    }

    /// <summary>
    /// Uses the volume collider's center when there is one, which equals the bounds center while
    /// the collider transform is identity.
    /// </summary>
    private Vector3 GetCubeWorldCenter()
    {
        if (volumeCollider == null)
        {
            return transform.TransformPoint(LocalCenter);
        }

        return volumeCollider.transform.TransformPoint(volumeCollider.center);
    }

    /// <summary>
    /// After the hierarchy moves, the owner shifts the spawnable parent by the
    /// offset between the SelectionBubble and the cube center.
    /// </summary>
    private void MaintainCubeCenterAfterHierarchyPoseChange(bool cubeWorldPoseChanged)
    {
        if (!cubeWorldPoseChanged
            || selectionBubble == null
            || !selectionBubble.HasOwnership())
        {
            return;
        }

        Transform parentTransform = GetNetworkedSpawnableTransform();
        if (parentTransform == null)
        {
            return;
        }

        // Example: bubble at (1,0,0) and cube center at (1.2,0,0) give a correction of (-0.2,0,0)
        // added to the spawnable position.
        Vector3 cubeCenterWorld = GetCubeWorldCenter();
        Vector3 correction = selectionBubble.transform.position - cubeCenterWorld;

        if (correction.sqrMagnitude <= 0.00000001f)
        {
            return;
        }

        // Translate only the spawnable parent.
        parentTransform.position += correction;
    }

    /// <summary>
    /// On the owner, moves the bubble onto the cube's world center while the spawnable keeps its
    /// world pose, refreshes everything fitted to the cube, and increases the recenter revision so
    /// that other clients start their recenter transition.
    /// </summary>
    private void RecenterOwnedSelectionBubbleOnCube()
    {
        if (selectionBubble == null
            || !selectionBubble.HasOwnership()
            || selectionBubble.Spawnable == null)
        {
            return;
        }

        Transform bubbleTransform = selectionBubble.transform;
        Transform spawnableTransform = selectionBubble.Spawnable.transform;
        Vector3 cubeCenterWorld = GetCubeWorldCenter();

        if ((bubbleTransform.position - cubeCenterWorld).sqrMagnitude <= 0.00000001f)
        {
            return;
        }

        // Recorded before the bubble moves, so the spawnable can be pinned back to this pose
        // afterwards.
        Vector3 preservedSpawnablePosition = spawnableTransform.position;
        Quaternion preservedSpawnableRotation = spawnableTransform.rotation;

        if (selectionBubble.bubbleRigidbody != null)
        {
            // The Rigidbody position is set as well, so physics does not pull the bubble back to
            // its old position.
            selectionBubble.bubbleRigidbody.position = cubeCenterWorld;
        }

        // Move the bubble first, then pin the parent back to its previous pose.
        bubbleTransform.position = cubeCenterWorld;
        spawnableTransform.SetPositionAndRotation(preservedSpawnablePosition, preservedSpawnableRotation);
        ReanchorIdleHandlesToCube();
        UpdateFaceLineRenderers();
        UpdateVolumeCollider();
        UpdateEnergyFlowLines();
        bubbleRecenterRevision++;
        Physics.SyncTransforms();
        CacheCubeWorldPose();
    }

    private Transform GetNetworkedSpawnableTransform()
    {
        if (selectionBubble == null || selectionBubble.Spawnable == null)
        {
            return null;
        }

        return selectionBubble.Spawnable.transform;
    }

    /// <summary>
    /// Applies a received spawnable-parent local pose. Returns true when the
    /// transform changed.
    /// </summary>
    private bool ApplyNetworkedSpawnableLocalPose(Vector3 localPosition, Quaternion localRotation)
    {
        Transform spawnableTransform = GetNetworkedSpawnableTransform();
        if (spawnableTransform == null)
        {
            return false;
        }

        // Only writes the transform when the received pose differs beyond the tolerances.
        bool positionChanged = !ApproximatelyEqual(spawnableTransform.localPosition, localPosition);
        bool rotationChanged = !ApproximatelyEqual(spawnableTransform.localRotation, localRotation);

        if (!positionChanged && !rotationChanged)
        {
            return false;
        }

        spawnableTransform.SetLocalPositionAndRotation(localPosition, localRotation);
        return true;
    }

    /// <summary>
    /// Records a received recenter: the target bubble pose, the final local parent
    /// pose and the stable parent world pose, then starts stabilization.
    /// </summary>
    private bool BeginOrUpdateRemoteRecenterTransition(
        int revision,
        Vector3 bubbleWorldPosition,
        Quaternion bubbleWorldRotation,
        Vector3 spawnableLocalPosition,
        Quaternion spawnableLocalRotation,
        Vector3 spawnableWorldPosition,
        Quaternion spawnableWorldRotation)
    {
        // Every received revision replaces the pending target, so overlapping recenters settle on
        // the latest one.
        lastRemoteRecenterRevision = revision;
        remoteRecenterRevisionInitialized = true;

        // Every revision replaces the pending endpoint.
        remoteRecenterPending = true;
        remoteRecenterBubbleWorldPosition = bubbleWorldPosition;
        remoteRecenterBubbleWorldRotation = bubbleWorldRotation;
        remoteRecenterSpawnableLocalPosition = spawnableLocalPosition;
        remoteRecenterSpawnableLocalRotation = spawnableLocalRotation;
        remoteStableSpawnableWorldPosition = spawnableWorldPosition;
        remoteStableSpawnableWorldRotation = spawnableWorldRotation;
        remoteStableSpawnableWorldPoseValid = true;

        // Keep the parent stabilized for a fixed minimum number of frames.
        remoteReleaseStabilizationFrames = Mathf.Max(
            remoteReleaseStabilizationFrames,
            RemoteReleaseStabilizationFrameCount);

        // Applies the hold at once, so the first frame already shows the owner's stable parent
        // pose.
        return MaintainRemoteSpawnableWorldPose();
    }

    /// <summary>
    /// Refreshed on every non-owner read, so the hold uses the latest owner pose.
    /// </summary>
    private void UpdateRemoteStableSpawnableWorldPose(
        Vector3 worldPosition,
        Quaternion worldRotation)
    {
        remoteStableSpawnableWorldPosition = worldPosition;
        remoteStableSpawnableWorldRotation = worldRotation;
        remoteStableSpawnableWorldPoseValid = true;
    }

    /// <summary>
    /// On non-owners, holds the spawnable parent at the owner's stable world pose
    /// while resizing, while a recenter is pending and during the stabilization
    /// frames. Once the bubble reaches the recenter target, the final local pose
    /// is applied.
    /// </summary>
    private bool MaintainRemoteSpawnableWorldPose()
    {
        // The owner remains authoritative for its own parent.
        if (HasLocalOwnership() || !remoteStableSpawnableWorldPoseValid)
        {
            return false;
        }

        // The hold covers an ongoing remote resize, a pending recenter and the frames counting
        // down after either.
        bool maintainStableWorldPose = remoteIsResizing
            || remoteRecenterPending
            || remoteReleaseStabilizationFrames > 0;

        if (!maintainStableWorldPose)
        {
            return false;
        }

        Transform spawnableTransform = GetNetworkedSpawnableTransform();
        if (spawnableTransform == null)
        {
            return false;
        }

        bool transformChanged = false;

        bool positionChanged = !ApproximatelyEqual(
            spawnableTransform.position,
            remoteStableSpawnableWorldPosition);
        bool rotationChanged = !ApproximatelyEqual(
            spawnableTransform.rotation,
            remoteStableSpawnableWorldRotation);

        if (positionChanged || rotationChanged)
        {
            spawnableTransform.SetPositionAndRotation(
                remoteStableSpawnableWorldPosition,
                remoteStableSpawnableWorldRotation);
            transformChanged = true;
        }

        // The final local pose is applied only after this client's bubble has arrived at the
        // owner's recenter pose, so the parent does not jump before the bubble does.
        if (remoteRecenterPending && IsSelectionBubbleAtRemoteRecenterTarget())
        {
            bool localPositionChanged = !ApproximatelyEqual(
                spawnableTransform.localPosition,
                remoteRecenterSpawnableLocalPosition);
            bool localRotationChanged = !ApproximatelyEqual(
                spawnableTransform.localRotation,
                remoteRecenterSpawnableLocalRotation);

            if (localPositionChanged || localRotationChanged)
            {
                spawnableTransform.SetLocalPositionAndRotation(
                    remoteRecenterSpawnableLocalPosition,
                    remoteRecenterSpawnableLocalRotation);
                transformChanged = true;
            }

            remoteRecenterPending = false;
        }

        // The countdown starts only once resizing and recentering are over, then drops one per
        // frame it runs.
        if (!remoteIsResizing
            && !remoteRecenterPending
            && remoteReleaseStabilizationFrames > 0)
        {
            remoteReleaseStabilizationFrames--;
        }

        // When the countdown ends the stable pose is invalidated, and
        // MaintainRemoteSpawnableWorldPose returns early until a new payload validates it again.
        if (!remoteIsResizing
            && !remoteRecenterPending
            && remoteReleaseStabilizationFrames <= 0)
        {
            remoteStableSpawnableWorldPoseValid = false;
        }

        return transformChanged;
    }

    /// <summary>
    /// Matches within 0.001 units and 0.1 degrees of the received bubble pose.
    /// </summary>
    private bool IsSelectionBubbleAtRemoteRecenterTarget()
    {
        if (selectionBubble == null)
        {
            return false;
        }

        Transform bubbleTransform = selectionBubble.transform;
        bool positionMatches = (bubbleTransform.position - remoteRecenterBubbleWorldPosition).sqrMagnitude
            <= (RemoteRecenterPositionTolerance * RemoteRecenterPositionTolerance);
        bool rotationMatches = Quaternion.Angle(
            bubbleTransform.rotation,
            remoteRecenterBubbleWorldRotation) <= RemoteRecenterRotationTolerance;

        return positionMatches && rotationMatches;
    }

    /// <summary>
    /// Squared distance at most 1e-8, which is a distance of 0.0001 units.
    /// </summary>
    private static bool ApproximatelyEqual(Vector3 first, Vector3 second)
    {
        return (first - second).sqrMagnitude <= 0.00000001f;
    }

    /// <summary>
    /// Compares the rotation angle against RemoteRecenterPositionTolerance, giving a limit of 0.001
    /// degrees.
    /// </summary>
    private static bool ApproximatelyEqual(Quaternion first, Quaternion second)
    {
        // Quaternion.Angle handles equivalent quaternions of opposite sign.
        return Quaternion.Angle(first, second) <= RemoteRecenterPositionTolerance;
    }

    /// <summary>
    /// A zero component leaves that axis without a limit.
    /// </summary>
    private Vector3 ApplyMaximumSize(Vector3 size)
    {
        if (maximumSize.x > 0f)
        {
            size.x = Mathf.Min(size.x, maximumSize.x);
        }

        if (maximumSize.y > 0f)
        {
            size.y = Mathf.Min(size.y, maximumSize.y);
        }

        if (maximumSize.z > 0f)
        {
            size.z = Mathf.Min(size.z, maximumSize.z);
        }

        return size;
    }

    private static Vector3 MakePositive(Vector3 value, float minimum)
    {
        return new Vector3(
            Mathf.Max(minimum, value.x),
            Mathf.Max(minimum, value.y),
            Mathf.Max(minimum, value.z));
    }

    /// <summary>
    /// Clears both velocities; callers set kinematic mode themselves.
    /// </summary>
    private static void StopRigidbody(Rigidbody body)
    {
        if (body == null)
        {
            return;
        }

        body.linearVelocity = Vector3.zero;
        body.angularVelocity = Vector3.zero;
    }

    /// <summary>
    /// Registers ReceiveImmediateCornerInteractionLock under the lock key; its (int, int, bool)
    /// parameters match the order of the array BroadcastCornerInteractionLock sends.
    /// </summary>
    public void RegisterMessages()
    {
        ((CreatorSpace.SelectionBubble.IPeer)this).RegisterMessage(CornerInteractionLockMessageKey, new Action<int, int, bool>(ReceiveImmediateCornerInteractionLock));
    }

    /// <summary>
    /// Sends the owner's lock state to the other clients as (player id, revision, locked). It is
    /// skipped unless this client is a registered owner, and an unchanged state is sent only when
    /// forced.
    /// </summary>
    private void BroadcastCornerInteractionLock(bool locked, bool force = false)
    {
        if (!peerRegistered || !HasLocalOwnership())
        {
            return;
        }

        if (!force && lastBroadcastCornerInteractionLockState == locked)
        {
            return;
        }

        lastBroadcastCornerInteractionLockState = locked;
        // Increased on every send, so receivers can drop stale or repeated messages.
        cornerInteractionLockMessageRevision++;

        CreatorSpace.SelectionBubble.IPeer peer = this;
        peer.Send(
            BubbleTarget.OTHERS,
            CornerInteractionLockMessageKey,
            new object[]
            {
                peer.GetLocalPlayerId(),
                cornerInteractionLockMessageRevision,
                locked
            });
    }

    /// <summary>
    /// Accepts lock messages only from the current owner, and only with a newer revision. A lock
    /// takes over the bubble at once; an unlock is reconciled unless the streamed state still shows
    /// a resize.
    /// </summary>
    private void ReceiveImmediateCornerInteractionLock(int senderOwnerId, int revision, bool locked)
    {
        CreatorSpace.SelectionBubble.IPeer peer = this;
        if (senderOwnerId != peer.GetOwnerId())
        {
            return;
        }

        // Example: after revision 5, a late revision 3 from the same owner is dropped; a new
        // owner's first message is accepted whatever its revision.
        if (lastReceivedCornerLockOwnerId == senderOwnerId && revision <= lastReceivedCornerLockRevision)
        {
            return;
        }

        lastReceivedCornerLockOwnerId = senderOwnerId;
        lastReceivedCornerLockRevision = revision;
        remoteCornerInteractionLocked = locked;
        RefreshSelectionBubbleExternalGrabState();

        // The lock is applied at once, ahead of the next streamed payload, by releasing any bubble
        // hold on this client.
        if (locked)
        {
            interactionLockOwner = InteractionLockOwner.CornerHandle;
            SuppressSelectionBubbleInteraction();

            if (IsSelectionBubbleActuallyGrabbed())
            {
                ForceSelectionBubbleReleaseForCornerLock();
            }
        }
        else if (!remoteIsResizing)
        {
            // While the streamed state still shows a resize, the reconcile waits for StreamRead to
            // clear it.
            ReconcileMutuallyExclusiveGrabs();
        }

        RefreshHandleGameObjectState();
    }

    /// <summary>
    /// Serializes the owner's bounds, resize state, fill toggle and poses into
    /// one of the rotating payload buffers. An unchanged payload reuses the
    /// previously published buffer.
    /// </summary>
    public object[] StreamWrite()
    {
        // Writes into the slot after the last published one. Example: published index 7 wraps to
        // slot 0.
        int payloadBufferIndex = networkPublishedBufferIndex < 0
            ? 0
            : (networkPublishedBufferIndex + 1) % NetworkWriteBufferCount;
        byte[] payload = networkWritePayloadBuffers[payloadBufferIndex];
        int payloadIndex = 0;

        payload[payloadIndex++] = NetworkPayloadVersion;

        bool isResizing = activeHandle != null;
        // Include active, releasing and waiting-for-bubble-release states.
        bool cornerWorkflowLock = activeCornerInteractionCount > 0
            || activeHandle != null
            || releaseSnapCoroutine != null
            || cornerLockWaitingForBubbleRelease
            || interactionLockOwner == InteractionLockOwner.CornerHandle;

        // The corner bits are zero when idle; StreamRead ignores them unless the resizing bit is
        // set.
        int cornerValue = isResizing ? (int)activeHandle.corner : 0;
        // Layout: corner<<5 | activeAxisMask<<2 | cornerInteractionLocked<<1 | isResizing.
        byte flags = 0;
        if (isResizing)
        {
            flags |= NetworkFlagIsResizing;
        }
        if (cornerWorkflowLock)
        {
            flags |= NetworkFlagCornerInteractionLocked;
        }
        int activeAxisMask = GetActiveAxisMask();
        // Example: corner 5 with axes X and Z (mask 5), locked and resizing gives 5<<5 | 5<<2 | 2
        // | 1 = 183.
        flags |= (byte)((activeAxisMask & NetworkAxisMaskBits) << NetworkAxisMaskShift);
        flags |= (byte)((cornerValue & NetworkCornerBits) << NetworkCornerShift);
        payload[payloadIndex++] = flags;

        // The fill bit is set only when both fill features are on and the toggle is ON.
        byte optionalState = 0;
        if (enableFill && enableFillToggle && fillToggleState)
        {
            optionalState |= NetworkSettingFlagFillToggleOn;
        }

        payload[payloadIndex++] = optionalState;

        // Without a spawnable, its local pose is sent as zero/identity and its world pose falls
        // back to the cube root's; without a bubble, the bubble pose is sent as zero/identity.
        Transform spawnableTransform = GetNetworkedSpawnableTransform();
        Transform bubbleTransform = selectionBubble != null ? selectionBubble.transform : null;
        Vector3 networkedSpawnableLocalPosition = spawnableTransform != null
            ? spawnableTransform.localPosition
            : Vector3.zero;
        Quaternion networkedSpawnableLocalRotation = spawnableTransform != null
            ? spawnableTransform.localRotation
            : Quaternion.identity;
        Vector3 ownershipSpawnableWorldPosition = spawnableTransform != null
            ? spawnableTransform.position
            : transform.position;
        Quaternion ownershipSpawnableWorldRotation = spawnableTransform != null
            ? spawnableTransform.rotation
            : transform.rotation;
        Vector3 preRecenterBubbleWorldPosition = bubbleTransform != null
            ? bubbleTransform.position
            : Vector3.zero;
        Quaternion preRecenterBubbleWorldRotation = bubbleTransform != null
            ? bubbleTransform.rotation
            : Quaternion.identity;

        // The field order must match StreamRead's reads exactly; every value is a little-endian
        // 32-bit field.
        WriteVector3(payload, ref payloadIndex, localMin);
        WriteVector3(payload, ref payloadIndex, localMax);
        WriteVector3(payload, ref payloadIndex, networkedSpawnableLocalPosition);
        WriteQuaternion(payload, ref payloadIndex, networkedSpawnableLocalRotation);
        WriteInt32(payload, ref payloadIndex, bubbleRecenterRevision);
        WriteVector3(payload, ref payloadIndex, preRecenterBubbleWorldPosition);
        WriteQuaternion(payload, ref payloadIndex, preRecenterBubbleWorldRotation);
        WriteVector3(payload, ref payloadIndex, ownershipSpawnableWorldPosition);
        WriteQuaternion(payload, ref payloadIndex, ownershipSpawnableWorldRotation);

        // Reuse the previously published array when values are unchanged;
        // otherwise advance one slot after the previous publish.
        if (networkPublishedBufferIndex >= 0
            && PayloadContentsEqual(payload, networkWritePayloadBuffers[networkPublishedBufferIndex]))
        {
            networkWriteEnvelope[0] = networkWritePayloadBuffers[networkPublishedBufferIndex];
            return networkWriteEnvelope;
        }

        // The new payload becomes the published one; the previous array stays untouched in its
        // slot.
        networkPublishedBufferIndex = payloadBufferIndex;
        networkWriteEnvelope[0] = payload;
        return networkWriteEnvelope;
    }

    /// <summary>
    /// Applies a payload from the owner: bounds (immediately or interpolated),
    /// resize and lock state, fill toggle, and the spawnable and bubble poses.
    /// A registered owner ignores incoming payloads.
    /// </summary>
    public void StreamRead(object[] data)
    {
        // Accepts only a single byte[] of at least the full payload length; anything else is
        // dropped.
        if (data == null || data.Length != 1 || !(data[0] is byte[] payload) || payload.Length < NetworkPayloadByteCount)
        {
            return;
        }

        int payloadIndex = 0;
        byte payloadVersion = payload[payloadIndex++];
        if (payloadVersion != NetworkPayloadVersion)
        {
            return;
        }

        bool localOwnsCube = HasLocalOwnership();
        // Registration happens in HandleSelectionBubbleReady, so an owner applies payloads
        // received before that point and ignores them afterwards.
        bool localReceiversAlreadyInitialized = peerRegistered;

        // An owner that has already registered as a peer ignores incoming state;
        // before registration the payload is still applied.
        if (localOwnsCube && localReceiversAlreadyInitialized)
        {
            return;
        }
        byte flags = payload[payloadIndex++];
        byte settingsFlags = payload[payloadIndex++];

        bool incomingIsResizing = (flags & NetworkFlagIsResizing) != 0;
        bool incomingCornerInteractionLocked = (flags & NetworkFlagCornerInteractionLocked) != 0;
        int incomingAxisMask = (flags >> NetworkAxisMaskShift) & NetworkAxisMaskBits;
        int incomingCornerValue = (flags >> NetworkCornerShift) & NetworkCornerBits;
        bool incomingFillToggleState = (settingsFlags & NetworkSettingFlagFillToggleOn) != 0;
        bool incomingHasValidCorner = incomingCornerValue >= 0 && incomingCornerValue < NetworkedHandleCount;
        bool incomingIsResizingValid = incomingIsResizing && incomingHasValidCorner;
        CornerId incomingActiveCorner = (CornerId)incomingCornerValue;

        Vector3 incomingMin = ReadVector3(payload, ref payloadIndex);
        Vector3 incomingMax = ReadVector3(payload, ref payloadIndex);
        Vector3 incomingSpawnableLocalPosition = ReadVector3(payload, ref payloadIndex);
        Quaternion incomingSpawnableLocalRotation = NormalizeQuaternion(ReadQuaternion(payload, ref payloadIndex));
        int incomingBubbleRecenterRevision = ReadInt32(payload, ref payloadIndex);
        Vector3 incomingBubbleRecenterWorldPosition = ReadVector3(payload, ref payloadIndex);
        Quaternion incomingBubbleRecenterWorldRotation = NormalizeQuaternion(
            ReadQuaternion(payload, ref payloadIndex));
        Vector3 incomingOwnershipSpawnableWorldPosition = ReadVector3(payload, ref payloadIndex);
        Quaternion incomingOwnershipSpawnableWorldRotation = NormalizeQuaternion(
            ReadQuaternion(payload, ref payloadIndex));

        // Compared with the last target rather than the displayed bounds, so onBoundsChanged fires
        // once per received change and not every interpolation frame.
        bool incomingBoundsChanged = !remoteBoundsTargetInitialized
            || !ApproximatelyEqual(remoteTargetLocalMin, incomingMin)
            || !ApproximatelyEqual(remoteTargetLocalMax, incomingMax);

        bool previousBoundsChanged = !ApproximatelyEqual(localMin, incomingMin) || !ApproximatelyEqual(localMax, incomingMax);

        // Changes that require redrawing the energy lines: a start or stop, a new axis mask, or a
        // different corner during a resize.
        bool resizeStateChanged = remoteIsResizing != incomingIsResizingValid
            || remoteActiveAxisMask != incomingAxisMask
            || (incomingIsResizingValid && remoteActiveCorner != incomingActiveCorner);

        bool cornerWorkflowChanged = remoteCornerInteractionLocked != incomingCornerInteractionLocked
            || remoteIsResizing != incomingIsResizingValid;

        bool previousResizeState = remoteIsResizing;
        // Applies bounds at once for an owner, before registration, or for the first target; later
        // updates are interpolated by LateUpdate.
        bool immediateResizeValues = localOwnsCube || !peerRegistered || !remoteBoundsTargetInitialized;
        SetRemoteBoundsTarget(incomingMin, incomingMax, immediateResizeValues);
        // Interpolated bounds are redrawn by LateUpdate, so only immediately applied bounds are
        // redrawn here.
        bool boundsNeedRedraw = immediateResizeValues && previousBoundsChanged;

        remoteIsResizing = incomingIsResizingValid;
        if (remoteIsResizing)
        {
            remoteActiveCorner = incomingActiveCorner;
        }
        remoteActiveAxisMask = incomingAxisMask;
        remoteCornerInteractionLocked = incomingCornerInteractionLocked;

        RefreshSelectionBubbleExternalGrabState();

        // The fill visibility follows the owner, and the toggle is updated without triggering the
        // owner-only click path.
        ApplyFillToggleState(incomingFillToggleState, true);
        if (cornerWorkflowChanged)
        {
            ReconcileMutuallyExclusiveGrabs();
        }

        if (previousResizeState && !remoteIsResizing)
        {
            // Keep the parent stabilized for a number of frames after the remote release.
            remoteReleaseStabilizationFrames = Mathf.Max(
                remoteReleaseStabilizationFrames,
                RemoteReleaseStabilizationFrameCount);
        }

        // Mirrors the owner's counter, so a later promotion to owner continues numbering from it.
        bubbleRecenterRevision = incomingBubbleRecenterRevision;

        bool cubeWorldPoseChanged = false;

        if (localOwnsCube)
        {
            lastRemoteRecenterRevision = incomingBubbleRecenterRevision;
            remoteRecenterRevisionInitialized = true;
            cubeWorldPoseChanged |= ApplyNetworkedSpawnableLocalPose(
                incomingSpawnableLocalPosition,
                incomingSpawnableLocalRotation);
        }
        else
        {
            UpdateRemoteStableSpawnableWorldPose(
                incomingOwnershipSpawnableWorldPosition,
                incomingOwnershipSpawnableWorldRotation);

            // The first payload always starts a recenter transition, so a late joiner adopts the
            // owner's poses through the same stabilized path.
            bool firstRecenterState = !remoteRecenterRevisionInitialized;
            bool recenterRevisionChanged = !firstRecenterState
                && incomingBubbleRecenterRevision != lastRemoteRecenterRevision;

            if (firstRecenterState || recenterRevisionChanged || remoteRecenterPending)
            {
                cubeWorldPoseChanged |= BeginOrUpdateRemoteRecenterTransition(
                    incomingBubbleRecenterRevision,
                    incomingBubbleRecenterWorldPosition,
                    incomingBubbleRecenterWorldRotation,
                    incomingSpawnableLocalPosition,
                    incomingSpawnableLocalRotation,
                    incomingOwnershipSpawnableWorldPosition,
                    incomingOwnershipSpawnableWorldRotation);
            }
            else if (remoteIsResizing || remoteReleaseStabilizationFrames > 0)
            {
                cubeWorldPoseChanged |= MaintainRemoteSpawnableWorldPose();
            }
            else
            {
                cubeWorldPoseChanged |= ApplyNetworkedSpawnableLocalPose(
                    incomingSpawnableLocalPosition,
                    incomingSpawnableLocalRotation);
            }
        }

        // Refits the collider, fill, trigger and sockets only when the bounds were changed here.
        if (boundsNeedRedraw)
        {
            UpdateVolumeCollider();
        }

        if (boundsNeedRedraw || cubeWorldPoseChanged)
        {
            UpdateFaceLineRenderers();

            // UpdateVolumeCollider already refreshes fill and Toggle. If only the cube-root
            // pose changed, refresh their transforms here.
            if (cubeWorldPoseChanged && !boundsNeedRedraw)
            {
                UpdateFillAndToggleTransforms();
            }

            if (localOwnsCube)
            {
                ReanchorIdleHandlesToCube();
            }

            CacheCubeWorldPose();
        }

        if (resizeStateChanged || boundsNeedRedraw || cubeWorldPoseChanged)
        {
            UpdateEnergyFlowLines();
        }

        // Uses the received target; during interpolation the displayed bounds lag behind these
        // values.
        if (incomingBoundsChanged)
        {
            // Remote bounds do not play the local resize-step audio.
            onBoundsChanged?.Invoke(incomingMin, incomingMax);
        }
    }

    /// <summary>
    /// The same array counts as equal without comparing bytes.
    /// </summary>
    private static bool PayloadContentsEqual(byte[] first, byte[] second)
    {
        if (first == second)
        {
            return true;
        }

        if (first == null || second == null || first.Length != second.Length)
        {
            return false;
        }

        for (int i = 0; i < first.Length; i++)
        {
            if (first[i] != second[i])
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Three floats as twelve bytes, the inverse of ReadVector3.
    /// </summary>
    private static void WriteVector3(byte[] payload, ref int index, Vector3 value)
    {
        WriteSingle(payload, ref index, value.x);
        WriteSingle(payload, ref index, value.y);
        WriteSingle(payload, ref index, value.z);
    }

    private static Vector3 ReadVector3(byte[] payload, ref int index)
    {
        return new Vector3(
            ReadSingle(payload, ref index),
            ReadSingle(payload, ref index),
            ReadSingle(payload, ref index));
    }

    private static void WriteQuaternion(byte[] payload, ref int index, Quaternion value)
    {
        WriteSingle(payload, ref index, value.x);
        WriteSingle(payload, ref index, value.y);
        WriteSingle(payload, ref index, value.z);
        WriteSingle(payload, ref index, value.w);
    }

    private static Quaternion ReadQuaternion(byte[] payload, ref int index)
    {
        return new Quaternion(
            ReadSingle(payload, ref index),
            ReadSingle(payload, ref index),
            ReadSingle(payload, ref index),
            ReadSingle(payload, ref index));
    }

    /// <summary>
    /// Stores the float's raw IEEE bits, so values come back bit-exact.
    /// </summary>
    private static void WriteSingle(byte[] payload, ref int index, float value)
    {
        WriteInt32(payload, ref index, BitConverter.SingleToInt32Bits(value));
    }

    private static float ReadSingle(byte[] payload, ref int index)
    {
        return BitConverter.Int32BitsToSingle(ReadInt32(payload, ref index));
    }

    /// <summary>
    /// Little-endian; example 0x01020304 is written as 04 03 02 01.
    /// </summary>
    private static void WriteInt32(byte[] payload, ref int index, int value)
    {
        payload[index++] = (byte)value;
        payload[index++] = (byte)(value >> 8);
        payload[index++] = (byte)(value >> 16);
        payload[index++] = (byte)(value >> 24);
    }

    /// <summary>
    /// Reassembles the four little-endian bytes and advances the index by four.
    /// </summary>
    private static int ReadInt32(byte[] payload, ref int index)
    {
        int value = payload[index]
            | (payload[index + 1] << 8)
            | (payload[index + 2] << 16)
            | (payload[index + 3] << 24);
        index += sizeof(int);
        return value;
    }

    /// <summary>
    /// Scales to unit length; a zero quaternion becomes identity instead of dividing by zero.
    /// Example: (0,0,0,2) becomes (0,0,0,1).
    /// </summary>
    private static Quaternion NormalizeQuaternion(Quaternion rotation)
    {
        float magnitude = Mathf.Sqrt(
            rotation.x * rotation.x
            + rotation.y * rotation.y
            + rotation.z * rotation.z
            + rotation.w * rotation.w);

        if (magnitude <= Mathf.Epsilon)
        {
            return Quaternion.identity;
        }

        float inverseMagnitude = 1f / magnitude;
        return new Quaternion(
            rotation.x * inverseMagnitude,
            rotation.y * inverseMagnitude,
            rotation.z * inverseMagnitude,
            rotation.w * inverseMagnitude);
    }

    /// <summary>
    /// Context-menu action that re-runs the layout steps on the current Inspector values, rebuilds
    /// the cube, recenters an owned bubble and raises onBoundsChanged.
    /// </summary>
    [ContextMenu("Apply Initial Layout")]
    public void ApplyInitialLayout()
    {
        SetInitialBounds();
        ResolveHandles();
        ConfigureHandleVolumeCollisionIgnores();
        CacheLineColors();
        ValidateVolumeColliderSetup();
        ConfigureEnergyFlowLines();
        InitializeFillFeature();
        RebuildCube(false);
        SetEnergyFlowEnabled(false);
        RecenterOwnedSelectionBubbleOnCube();
        CacheCubeWorldPose();
        onBoundsChanged?.Invoke(localMin, localMax);
    }

    /// <summary>
    /// Context-menu action that abandons any local interaction, broadcasting an unlock if this
    /// owner was in one, then returns to the initial bounds with kinematic handles and raises
    /// onBoundsChanged.
    /// </summary>
    [ContextMenu("Reset Runtime Bounds")]
    public void ResetRuntimeBounds()
    {
        if (releaseSnapCoroutine != null)
        {
            StopCoroutine(releaseSnapCoroutine);
            releaseSnapCoroutine = null;
        }

        if (ownershipLossSnapCoroutine != null)
        {
            StopCoroutine(ownershipLossSnapCoroutine);
            ownershipLossSnapCoroutine = null;
        }

        if (HasLocalOwnership() && IsCornerInteractionInProgress())
        {
            BroadcastCornerInteractionLock(false);
        }

        if (cornerHandles != null)
        {
            foreach (CornerHandle entry in cornerHandles)
            {
                if (entry != null && entry.body != null)
                {
                    // Makes every handle kinematic before the rebuild moves the handles onto the
                    // new corners.
                    SetHandleKinematic(entry, true);
                }
            }
        }

        activeHandle = null;
        rejectedHandleResnapsPending.Clear();

        cornerLockWaitingForBubbleRelease = false;
        interactionLockOwner = InteractionLockOwner.None;
        activeCornerInteractionCount = 0;
        remoteCornerInteractionLocked = false;
        remoteBoundsTargetInitialized = false;
        remoteBoundsInterpolationActive = false;
        ResetActiveAxes();
        RestoreHandleGrabbableStates();
        SetEnergyFlowEnabled(false);
        RestoreResizeInteractionLayers();
        RestoreSelectionBubbleInteraction();

        SetInitialBounds();

        RebuildCube(false);
        Physics.SyncTransforms();
        RecenterOwnedSelectionBubbleOnCube();
        CacheCubeWorldPose();
        onBoundsChanged?.Invoke(localMin, localMax);
    }

    /// <summary>
    /// The party that owns the shared grab: CornerHandle blocks bubble grabs, SelectionBubble
    /// blocks handle grabs, and None allows either.
    /// </summary>
    private enum InteractionLockOwner
    {
        None,
        CornerHandle,
        SelectionBubble
    }

    /// <summary>
    /// One changed GameObject and the layer it had before the resize layer was applied.
    /// </summary>
    private struct LayerRestoreState
    {
        public GameObject gameObject;
        public int originalLayer;
    }
}
