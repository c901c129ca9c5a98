// Stands in for Autohand's HandBase and Hand: what the hand holds, grab/release/squeeze, its settings.
using System.Collections.Generic;
using UnityEngine;

namespace Autohand
{
    public class HandBase : MonoBehaviour
    {
        public const string grabbableLayerNameDefault = "Grabbable";
        public static readonly string[] handLayers = { "Hand", "HandHolding", "HandReleasing" };

        public static int GetHandsLayerMask() => LayerMask.GetMask(handLayers);
    }

    public partial class Hand : HandBase
    {
        public bool left;
        public Finger[] fingers = new Finger[0];
        public Transform follow;
        public Transform palmTransform;
        public Transform handGrabPoint;
        public Transform moveTo;
        public HandFollow handFollow;
        public float reachDistance = 0.2f;
        public float throwPower = 1f;
        public float gripOffset;
        public GrabType grabType = GrabType.HandToGrabbable;
        public bool usingHighlight = true;
        public LayerMask highlightLayers;
        public Material defaultHighlight;
        public MonoBehaviour highlighter;
        public Animator handAnimator;
        public LayerMask ignoreGrabCheckLayers;

        public Rigidbody body;

        public Grabbable holdingObj { get; private set; }
        public GrabbablePose currentHeldPose { get; private set; }
        public bool squeezing { get; private set; }

        public Grabbable GetHeld() => holdingObj;
        public Grabbable GetHeldGrabbable() => holdingObj;
        public bool IsHolding() => holdingObj != null;

        // Grabs the nearest grabbable within reach of the palm (no physics here: by distance).
        public void Grab()
        {
            if (holdingObj != null) return;
            var from = (palmTransform != null ? palmTransform : transform).position;
            Grabbable best = null;
            float bestDistance = reachDistance;
            foreach (var g in FindObjectsOfType<Grabbable>())
            {
                float d = Vector3.Distance(from, g.transform.position);
                if (d <= bestDistance && g.CanGrab(this)) { best = g; bestDistance = d; }
            }
            if (best != null) TryGrab(best);
        }

        public bool CanGrab(Grabbable grab) => grab != null && grab.CanGrab(this);

        public void TryGrab(Grabbable grab)
        {
            if (grab == null || holdingObj == grab || !grab.CanGrab(this)) return;
            if (holdingObj != null) Release();
            grab.OnBeforeGrab(this);
            holdingObj = grab;
            currentHeldPose = grab.GetComponent<GrabbablePose>();
            if (currentHeldPose != null && currentHeldPose.HasPose(left)) currentHeldPose.SetHandPose(this);
            else currentHeldPose = null;
            grab.OnGrab(this);
        }

        // Places the hand and the grabbable where they are given (world space) and holds it.
        public void CreateGrabConnection(Grabbable grabbable, Vector3 handPosOffset, Quaternion handRotOffset, Vector3 holderPosOffset,
            Quaternion holderRotOffset, bool alignToGrabbable = false, bool withFingerTargeting = true)
        {
            if (grabbable == null) return;
            transform.SetPositionAndRotation(handPosOffset, handRotOffset);
            grabbable.transform.SetPositionAndRotation(holderPosOffset, holderRotOffset);
            TryGrab(grabbable);
        }

        public void BreakGrabConnection() => Release();

        // No colliders to bend against here: the fingers touch nothing.
        public void BendFingersUntilHit(Grabbable grabbable)
        {
            foreach (var finger in fingers) if (finger != null) finger.lastHitBend = 0f;
        }

        public void Release()
        {
            var held = holdingObj;
            if (held == null) return;
            if (squeezing) Unsqueeze();
            holdingObj = null;
            currentHeldPose = null;
            held.OnRelease(this);
        }

        public void ForceReleaseGrab()
        {
            if (holdingObj != null) holdingObj.ForceHandRelease(this);
        }

        public void Squeeze()
        {
            squeezing = true;
            if (holdingObj != null) holdingObj.OnSqueeze(this);
        }

        public void Unsqueeze()
        {
            squeezing = false;
            if (holdingObj != null) holdingObj.OnUnsqueeze(this);
        }

        // No controller here to vibrate.
        public void PlayHapticVibration(float duration = 0.025f, float amp = 0.5f) { }

        protected virtual void Awake()
        {
            if (body == null) body = GetComponent<Rigidbody>();
        }

        protected virtual void OnDisable() => Release();
    }
}
