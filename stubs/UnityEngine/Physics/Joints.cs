// Stands in for UnityEngine's 3D joints (Joint, FixedJoint, HingeJoint, ConfigurableJoint) and their setting structs: they keep their settings; nothing is simulated.
namespace UnityEngine
{
    public enum ConfigurableJointMotion { Locked, Limited, Free }
    public enum JointProjectionMode { None, PositionAndRotation, PositionOnly }
    public enum RotationDriveMode { XYAndZ, Slerp }

    /// <summary>
    /// Unity's JointSpring also has a damper field, which this one lacks.
    /// </summary>
    public struct JointSpring { public float spring; public float targetPosition; }
    public struct JointLimits { public float min; public float max; }
    public struct SoftJointLimit { public float limit; }
    public struct JointDrive { public float positionSpring; public float positionDamper; public float maximumForce; }

    public class Joint : Component
    {
        [SerializeField] Rigidbody m_ConnectedBody;
        [SerializeField] Vector3 m_Axis = Vector3.right;
        [SerializeField] float m_BreakForce = Mathf.Infinity;
        [SerializeField] float m_BreakTorque = Mathf.Infinity;
        public Rigidbody connectedBody { get { return m_ConnectedBody; } set { m_ConnectedBody = value; } }
        public Vector3 axis { get { return m_Axis; } set { m_Axis = value; } }
        public float breakForce { get { return m_BreakForce; } set { m_BreakForce = value; } }
        public float breakTorque { get { return m_BreakTorque; } set { m_BreakTorque = value; } }
    }

    public class FixedJoint : Joint { }

    public class HingeJoint : Joint
    {
        [SerializeField] JointSpring m_Spring;
        [SerializeField] JointLimits m_Limits;
        [SerializeField] bool m_UseSpring;
        public JointSpring spring { get { return m_Spring; } set { m_Spring = value; } }
        public JointLimits limits { get { return m_Limits; } set { m_Limits = value; } }
        public bool useSpring { get { return m_UseSpring; } set { m_UseSpring = value; } }
        /// <summary>
        /// In this stub the angle is always 0, whereas Unity reports the hinge's current angle in
        /// degrees from its rest position.
        /// </summary>
        public float angle { get { return 0f; } }
    }

    public class ConfigurableJoint : Joint
    {
        [SerializeField] Vector3 m_SecondaryAxis = Vector3.up;
        [SerializeField] ConfigurableJointMotion m_XMotion = ConfigurableJointMotion.Free, m_YMotion = ConfigurableJointMotion.Free, m_ZMotion = ConfigurableJointMotion.Free;
        [SerializeField] ConfigurableJointMotion m_AngularXMotion = ConfigurableJointMotion.Free, m_AngularYMotion = ConfigurableJointMotion.Free, m_AngularZMotion = ConfigurableJointMotion.Free;
        [SerializeField] SoftJointLimit m_LinearLimit, m_LowAngularXLimit, m_HighAngularXLimit;
        [SerializeField] JointDrive m_AngularXDrive, m_AngularYZDrive, m_SlerpDrive;
        [SerializeField] RotationDriveMode m_RotationDriveMode;
        [SerializeField] JointProjectionMode m_ProjectionMode;
        [SerializeField] float m_ProjectionDistance = 0.1f;
        [SerializeField] float m_ProjectionAngle = 180f;
        public Vector3 secondaryAxis { get { return m_SecondaryAxis; } set { m_SecondaryAxis = value; } }
        public ConfigurableJointMotion xMotion { get { return m_XMotion; } set { m_XMotion = value; } }
        public ConfigurableJointMotion yMotion { get { return m_YMotion; } set { m_YMotion = value; } }
        public ConfigurableJointMotion zMotion { get { return m_ZMotion; } set { m_ZMotion = value; } }
        public ConfigurableJointMotion angularXMotion { get { return m_AngularXMotion; } set { m_AngularXMotion = value; } }
        public ConfigurableJointMotion angularYMotion { get { return m_AngularYMotion; } set { m_AngularYMotion = value; } }
        public ConfigurableJointMotion angularZMotion { get { return m_AngularZMotion; } set { m_AngularZMotion = value; } }
        public SoftJointLimit linearLimit { get { return m_LinearLimit; } set { m_LinearLimit = value; } }
        public SoftJointLimit lowAngularXLimit { get { return m_LowAngularXLimit; } set { m_LowAngularXLimit = value; } }
        public SoftJointLimit highAngularXLimit { get { return m_HighAngularXLimit; } set { m_HighAngularXLimit = value; } }
        public JointDrive angularXDrive { get { return m_AngularXDrive; } set { m_AngularXDrive = value; } }
        public JointDrive angularYZDrive { get { return m_AngularYZDrive; } set { m_AngularYZDrive = value; } }
        public JointDrive slerpDrive { get { return m_SlerpDrive; } set { m_SlerpDrive = value; } }
        public RotationDriveMode rotationDriveMode { get { return m_RotationDriveMode; } set { m_RotationDriveMode = value; } }
        public JointProjectionMode projectionMode { get { return m_ProjectionMode; } set { m_ProjectionMode = value; } }
        public float projectionDistance { get { return m_ProjectionDistance; } set { m_ProjectionDistance = value; } }
        public float projectionAngle { get { return m_ProjectionAngle; } set { m_ProjectionAngle = value; } }
    }
}
