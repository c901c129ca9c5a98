// Stands in for UnityEngine.WheelCollider, WheelHit and WheelFrictionCurve: the wheel keeps its torques, angle and friction; it never touches ground and does not turn; its pose is its transform less the suspension.
namespace UnityEngine
{
    public struct WheelFrictionCurve
    {
        public float stiffness { get; set; }
    }

    public struct WheelHit
    {
        public Collider collider { get; set; }
        public float forwardSlip { get; set; }
    }

    public class WheelCollider : Collider
    {
        [SerializeField] float m_SuspensionDistance = 0.3f;
        [SerializeField] Vector3 m_Center;
        [SerializeField] WheelFrictionCurve m_ForwardFriction = new WheelFrictionCurve { stiffness = 1f };
        [SerializeField] WheelFrictionCurve m_SidewaysFriction = new WheelFrictionCurve { stiffness = 1f };
        public WheelFrictionCurve forwardFriction { get { return m_ForwardFriction; } set { m_ForwardFriction = value; } }
        public WheelFrictionCurve sidewaysFriction { get { return m_SidewaysFriction; } set { m_SidewaysFriction = value; } }
        public float motorTorque { get; set; }
        public float brakeTorque { get; set; }
        public float steerAngle { get; set; }
        public float rpm { get { return 0f; } }

        public bool GetGroundHit(out WheelHit hit) { hit = default(WheelHit); return false; }
        public void GetWorldPose(out Vector3 pos, out Quaternion quat)
        {
            pos = transform.TransformPoint(m_Center - Vector3.up * m_SuspensionDistance);
            quat = transform.rotation * Quaternion.Euler(0f, steerAngle, 0f);
        }
        /// <summary>
        /// Empty body: the stub does nothing, unlike Unity, where this sets how many physics
        /// substeps wheels take below and above the speed threshold.
        /// </summary>
        public void ConfigureVehicleSubsteps(float speedThreshold, int stepsBelowThreshold, int stepsAboveThreshold) { }
    }
}
