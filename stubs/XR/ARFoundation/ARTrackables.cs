// Stands in for AR Foundation's trackables and their managers (ARTrackable, TrackableCollection, ARTrackableManager, ARPlane(Manager), ARAnchor(Manager)): nothing is detected; a host adds planes (AddTrackable); anchors are kept on this machine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.XR.ARSubsystems;

namespace UnityEngine.XR.ARFoundation
{
    /// <summary>
    /// A manager's Track gives a trackable a new id if it has none, marks it Tracking and files it
    /// by id, and trackables wraps that live dictionary. AddTrackable builds the plane, fills it
    /// in, tracks it and raises planesChanged with it as the only added plane. A plane with several
    /// classification flags reads by fixed precedence, so Floor with Table gives Floor. Anchors are
    /// added only while the subsystem runs; saving stores the anchor's current pose under a new
    /// GUID in a static table cleared on EngineLoop reset, and loading adds a fresh anchor, with a
    /// new id, at that pose.
    /// </summary>
    public abstract class ARTrackable : MonoBehaviour
    {
        static long nextId;
        // Stand-in: the id a trackable gets once its manager tracks it.
        public TrackableId trackableId { get; internal set; }
        public TrackingState trackingState { get; set; } = TrackingState.None;
        /// <summary>
        /// Ids come from a process-wide counter with a fixed first half, so they differ within a
        /// run but repeat after a restart.
        /// </summary>
        internal static TrackableId NewId() { return new TrackableId(0xA5, (ulong)Interlocked.Increment(ref nextId)); }
    }

    public class TrackableCollection<TTrackable> : IEnumerable<TTrackable> where TTrackable : ARTrackable
    {
        readonly Dictionary<TrackableId, TTrackable> items;
        internal TrackableCollection(Dictionary<TrackableId, TTrackable> items) { this.items = items; }

        public bool TryGetTrackable(TrackableId trackableId, out TTrackable trackable) { return items.TryGetValue(trackableId, out trackable); }
        public IEnumerator<TTrackable> GetEnumerator() { return items.Values.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public abstract class ARTrackableManager<TSubsystem, TTrackable> : MonoBehaviour where TSubsystem : ARSubsystemBase, new() where TTrackable : ARTrackable
    {
        internal readonly Dictionary<TrackableId, TTrackable> tracked = new Dictionary<TrackableId, TTrackable>();
        readonly TSubsystem ownSubsystem = new TSubsystem();

        // The subsystem runs while the manager is enabled.
        public TSubsystem subsystem { get { return ownSubsystem; } }
        public TrackableCollection<TTrackable> trackables { get { return new TrackableCollection<TTrackable>(tracked); } }

        protected virtual void OnEnable() { ownSubsystem.running = true; }
        protected virtual void OnDisable() { ownSubsystem.running = false; }

        internal void Track(TTrackable trackable)
        {
            if (trackable.trackableId == TrackableId.invalidId) trackable.trackableId = ARTrackable.NewId();
            trackable.trackingState = TrackingState.Tracking;
            tracked[trackable.trackableId] = trackable;
        }
    }

    public class ARPlane : ARTrackable
    {
        // Stand-in: what the platform reports for this plane.
        public PlaneClassifications classifications { get; set; }
        public PlaneClassification classification
        {
            get
            {
                var c = classifications;
                if (c == PlaneClassifications.None) return PlaneClassification.None;
                if ((c & PlaneClassifications.Floor) != 0) return PlaneClassification.Floor;
                if ((c & PlaneClassifications.WallFace) != 0) return PlaneClassification.Wall;
                if ((c & PlaneClassifications.Ceiling) != 0) return PlaneClassification.Ceiling;
                if ((c & PlaneClassifications.Table) != 0) return PlaneClassification.Table;
                if ((c & PlaneClassifications.SeatOrCouch) != 0) return PlaneClassification.Seat;
                if ((c & PlaneClassifications.DoorFrame) != 0) return PlaneClassification.Door;
                if ((c & PlaneClassifications.WindowFrame) != 0) return PlaneClassification.Window;
                return PlaneClassification.Other;
            }
        }
        public Vector2 size { get; set; }
        public Vector3 center { get { return transform.position; } }
        public event Action<ARPlaneBoundaryChangedEventArgs> boundaryChanged;
        public void RaiseBoundaryChanged() { boundaryChanged?.Invoke(new ARPlaneBoundaryChangedEventArgs(this)); }
    }

    public struct ARPlaneBoundaryChangedEventArgs
    {
        public ARPlaneBoundaryChangedEventArgs(ARPlane plane) { this.plane = plane; }
        public ARPlane plane { get; }
    }

    public struct ARPlanesChangedEventArgs
    {
        public ARPlanesChangedEventArgs(List<ARPlane> added, List<ARPlane> updated, List<ARPlane> removed) { this.added = added; this.updated = updated; this.removed = removed; }
        public List<ARPlane> added { get; }
        public List<ARPlane> updated { get; }
        public List<ARPlane> removed { get; }
    }

    public class ARPlaneManager : ARTrackableManager<XRPlaneSubsystem, ARPlane>
    {
        [SerializeField] GameObject m_PlanePrefab;
        [SerializeField] PlaneDetectionMode m_DetectionMode = PlaneDetectionMode.Horizontal | PlaneDetectionMode.Vertical;

        public GameObject planePrefab { get { return m_PlanePrefab; } set { m_PlanePrefab = value; } }
        public PlaneDetectionMode requestedDetectionMode { get { return m_DetectionMode; } set { m_DetectionMode = value; } }
        public event Action<ARPlanesChangedEventArgs> planesChanged;

        // Stand-in: the platform detected this plane (a GameObject from planePrefab, or a new one, under this manager).
        public ARPlane AddTrackable(Pose pose, PlaneClassifications classifications, Vector2 size)
        {
            GameObject go = m_PlanePrefab != null ? Instantiate(m_PlanePrefab, transform) : new GameObject("ARPlane");
            if (m_PlanePrefab == null) go.transform.SetParent(transform, false);
            go.transform.SetPositionAndRotation(pose.position, pose.rotation);
            ARPlane plane = go.GetComponent<ARPlane>() ?? go.AddComponent<ARPlane>();
            plane.classifications = classifications;
            plane.size = size;
            Track(plane);
            planesChanged?.Invoke(new ARPlanesChangedEventArgs(new List<ARPlane> { plane }, new List<ARPlane>(), new List<ARPlane>()));
            return plane;
        }
    }

    public class XRPlaneSubsystem : ARSubsystemBase { }

    public class ARAnchor : ARTrackable
    {
    }

    // Anchors live on this machine: added at a pose, saved and loaded by a GUID for as long as the run lasts.
    public class ARAnchorManager : ARTrackableManager<XRAnchorSubsystem, ARAnchor>
    {
        static readonly Dictionary<SerializableGuid, Pose> saved = new Dictionary<SerializableGuid, Pose>();
        static ARAnchorManager() { EngineLoop.EngineReset += () => saved.Clear(); }

        public Task<Result<ARAnchor>> TryAddAnchorAsync(Pose pose)
        {
            if (!subsystem.running) return Task.FromResult(new Result<ARAnchor>(new XRResultStatus(false, "Anchor subsystem not running"), null));
            var go = new GameObject("ARAnchor");
            go.transform.SetPositionAndRotation(pose.position, pose.rotation);
            var anchor = go.AddComponent<ARAnchor>();
            Track(anchor);
            return Task.FromResult(new Result<ARAnchor>(new XRResultStatus(true), anchor));
        }

        public bool TryRemoveAnchor(ARAnchor anchor)
        {
            return anchor != null && tracked.Remove(anchor.trackableId);
        }

        public Task<Result<SerializableGuid>> TrySaveAnchorAsync(ARAnchor anchor)
        {
            if (anchor == null || !tracked.ContainsKey(anchor.trackableId))
                return Task.FromResult(new Result<SerializableGuid>(new XRResultStatus(false, "Anchor not tracked"), default(SerializableGuid)));
            var guid = new SerializableGuid(Guid.NewGuid());
            saved[guid] = new Pose(anchor.transform.position, anchor.transform.rotation);
            return Task.FromResult(new Result<SerializableGuid>(new XRResultStatus(true), guid));
        }

        public Task<Result<ARAnchor>> TryLoadAnchorAsync(SerializableGuid savedAnchorGuid)
        {
            if (!saved.TryGetValue(savedAnchorGuid, out var pose))
                return Task.FromResult(new Result<ARAnchor>(new XRResultStatus(false, "No saved anchor " + savedAnchorGuid), null));
            return TryAddAnchorAsync(pose);
        }
    }
}
