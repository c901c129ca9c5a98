// Stands in for AR Foundation's subsystem types (UnityEngine.XR.ARSubsystems: TrackableId, TrackingState, SerializableGuid, PlaneClassification(s), PlaneDetectionMode, Result, XRResultStatus, XRCameraSubsystem, XRAnchorSubsystem).
using System;

namespace UnityEngine.XR.ARSubsystems
{
    /// <summary>
    /// TrackableId compares both halves, its default being invalidId; XRResultStatus's success flag
    /// alone decides IsSuccess and IsError; subsystems only flip running on Start and Stop.
    /// </summary>
    public struct TrackableId : IEquatable<TrackableId>
    {
        readonly ulong subId1, subId2;
        public TrackableId(ulong subId1, ulong subId2) { this.subId1 = subId1; this.subId2 = subId2; }
        public static TrackableId invalidId { get { return default(TrackableId); } }

        public bool Equals(TrackableId other) { return subId1 == other.subId1 && subId2 == other.subId2; }
        public override bool Equals(object obj) { return obj is TrackableId t && Equals(t); }
        public override int GetHashCode() { return HashCode.Combine(subId1, subId2); }
        public static bool operator ==(TrackableId a, TrackableId b) { return a.Equals(b); }
        public static bool operator !=(TrackableId a, TrackableId b) { return !a.Equals(b); }
        public override string ToString() { return subId1.ToString("X16") + "-" + subId2.ToString("X16"); }
    }

    [Serializable]
    public struct SerializableGuid : IEquatable<SerializableGuid>
    {
        /// <summary>
        /// The GUID is kept as text and parsed on each read, an empty one giving Guid.Empty,
        /// whereas AR Foundation stores it as two 64-bit halves.
        /// </summary>
        [SerializeField] string m_Guid;
        public SerializableGuid(Guid guid) { m_Guid = guid.ToString(); }

        public Guid guid { get { return string.IsNullOrEmpty(m_Guid) ? Guid.Empty : Guid.Parse(m_Guid); } }
        public bool Equals(SerializableGuid other) { return guid == other.guid; }
        public override bool Equals(object obj) { return obj is SerializableGuid g && Equals(g); }
        public override int GetHashCode() { return guid.GetHashCode(); }
        public override string ToString() { return guid.ToString(); }
    }

    public enum TrackingState { None, Limited, Tracking }

    public enum PlaneClassification { None, Wall, Floor, Ceiling, Table, Seat, Door, Window, Other }

    [Flags]
    public enum PlaneClassifications { None = 0, WallFace = 1, WallArt = 2, Floor = 4, Ceiling = 8, Table = 16, SeatOrCouch = 32, DoorFrame = 64, WindowFrame = 128, Bed = 256, Screen = 512, Other = 1024 }

    [Flags]
    public enum PlaneDetectionMode { None = 0, Horizontal = 1, Vertical = 2, NotAxisAligned = 4 }

    public readonly struct XRResultStatus
    {
        readonly bool success;
        readonly string message;
        public XRResultStatus(bool success, string message = null) { this.success = success; this.message = message; }
        public bool IsSuccess() { return success; }
        public bool IsError() { return !success; }
        public override string ToString() { return success ? "Success" : (message ?? "Error"); }
    }

    public readonly struct Result<T>
    {
        public Result(XRResultStatus status, T value) { this.status = status; this.value = value; }
        public XRResultStatus status { get; }
        public T value { get; }
    }

    public abstract class ARSubsystemBase : ISubsystem
    {
        public bool running { get; internal set; }
        public void Start() { running = true; }
        public void Stop() { running = false; }
    }

    public class XRCameraSubsystem : ARSubsystemBase { }
    public class XRAnchorSubsystem : ARSubsystemBase { }
}
