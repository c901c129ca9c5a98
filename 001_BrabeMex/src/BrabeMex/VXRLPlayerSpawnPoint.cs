using System;
using Autohand;
using UnityEngine;

namespace BrabeMex
{
    /// <summary>
    /// A scene's player spawn point and its per-scene settings for the local rig: movement, hands,
    /// rays, teleporter and camera overrides (each applied only when flagged), objects to attach
    /// to the rig, extra watch buttons and windows, and whether the scene is a creator space.
    /// On Awake it hands itself to the local rig's <see cref="DecoupledRigLinker"/>, which applies
    /// the settings once the hands exist.
    /// </summary>
    public class VXRLPlayerSpawnPoint : MonoBehaviour
    {
        [Serializable]
        public struct CreatorSpaceOptions
        {
            public bool dontUseCreatorMenu;
        }

        [Serializable]
        public struct MovementOptions
        {
            public Flaggable<float> maxMoveSpeed;
            public Flaggable<float> moveAcceleration;
            public Flaggable<float> snapTurnAngle;
            public Flaggable<float> smoothTurnSpeed;
            public Flaggable<float> maxStepHeight;
            public Flaggable<float> maxStepAngle;
            public Flaggable<float> jumpPower;
            public Flaggable<float> sceneGravity;
        }

        [Serializable]
        public struct HandOptions
        {
            public Flaggable<float> reachDistance;
            public Flaggable<float> throwPower;
            public Flaggable<GrabType> grabType;
            public Flaggable<bool> enableHighlight;
            public Flaggable<LayerMask> customHighlightLayers;
            public Flaggable<Material> customHighlightMaterial;
            public Flaggable<float> grabbingVolumeMultiplier;
            public bool enableDistGrab;
            public Flaggable<float> distanceGrabRange;
        }

        [Serializable]
        public struct RaycastOptions
        {
            public Flaggable<float> maxRaycastDistance;
            public Flaggable<float> maxSmallRaycastDistance;
        }

        [Serializable]
        public struct TeleporterOptions
        {
            public Flaggable<float> distanceMultiplier;
            public Flaggable<float> curveStrength;
            public Flaggable<float> antiGravMultiplier;
        }

        [Serializable]
        public struct CameraOptions
        {
            public Flaggable<float> clippingPlaneNear;
            public Flaggable<float> clippingPlaneFar;
            public Flaggable<LayerMask> cullingMask;
        }

        [Serializable]
        public struct CustomWatchButtons
        {
            public RectTransform[] newButtons;
            public RectTransform[] newWindows;
        }

        /// <summary>
        /// Where on the rig an object is attached.
        /// </summary>
        public enum ReParentTransform
        {
            HeadCamera,
            SeatedOffset,
            MiniMenuParent,
            LeftHand,
            RightHand,
            TrackerOffsets
        }

        /// <summary>
        /// An object attached to the rig; unflagged position, rotation and scale are reset.
        /// </summary>
        [Serializable]
        public struct ReparentingToRig
        {
            public Transform objectToReparent;
            public ReParentTransform reParentingLocation;
            public Flaggable<Vector3> overridePosition;
            public Flaggable<Vector3> overrideRotation;
            public Flaggable<Vector3> overrideScale;
        }

        public bool EnableCreatorSpaceFunctionality;
        public CreatorSpaceOptions creatorSpaceOptions;
        public MovementOptions movementOptions;
        public HandOptions handOptions = new HandOptions { enableDistGrab = true };
        public RaycastOptions raycastOptions;
        public TeleporterOptions teleporterOptions;
        public CameraOptions cameraOptions;
        public CustomWatchButtons customWatchButtons;
        public ReparentingToRig[] reparentingToRig = new ReparentingToRig[0];

        private void Awake()
        {
            DecoupledRigLinker rig = FindAnyObjectByType<DecoupledRigLinker>(FindObjectsInactive.Include);
            if (rig != null)
                rig.InitializationInfo(this);
        }
    }
}
