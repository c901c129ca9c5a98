/*
 * Turns one transform of a rigged body into a physics bone. It gets a capsule collider, a
 * rigidbody and, when the parent transform also carries a bone, a ConfigurableJoint tied to the
 * parent's rigidbody. ActiveRagdollCreator calls Create and then ApplyProperties, which copies the
 * creator's shared BoneProperties onto those components. At play time Start fetches the components
 * again and turns off collision between the bone and its parent.
 */
using UnityEngine;

public class ActiveRagdollBone : MonoBehaviour
{  
  [System.Serializable]
  public class BoneProperties{
    public PhysicsMaterial physicsMaterial;
    public float defaultCapsuleRadius = 0.1f;
    public float defaultCapsuleHeight = 0.1f;
    public float defaultBoneMass = 0.5f;

    public float minLimitX = -5;
    public float maxLimitX = 5;

    public float minLimitY = -5;
    public float maxLimitY = 5;

    public float minLimitZ = -5;
    public float maxLimitZ = 5;

    public float xSpring = 1;
    public float xDamper = 1;
    public float xForce = 1;

    /// <summary>
    /// Slerp makes the joint use slerpDrive, while XYAndZ uses angularXDrive and angularYZDrive;
    /// ApplyProperties fills all three with the same spring, damper and force.
    /// </summary>
    public RotationDriveMode driveMode = RotationDriveMode.Slerp;

    /// <summary>
    /// When true, the joint moves the bone back once it drifts farther than projectionDistance or
    /// projectionAngle from what the joint allows.
    /// </summary>
    public bool useProjection = true;
    public float projectionDistance = 0.1f;
    public float projectionAngle = 5;
  }

[SerializeField]
private Rigidbody rb;
[SerializeField]
private CapsuleCollider coll;
[SerializeField]
private ConfigurableJoint joint;
/// <summary>
/// Filled by Create from the parent transform; it stays null for a root bone, which then has no
/// joint.
/// </summary>
[SerializeField]
private ActiveRagdollBone parentBone;

/// <summary>
/// ApplyProperties reads defaultBoneProperties through this, so Create must have run first.
/// </summary>
[SerializeField]
private ActiveRagdollCreator myCreator;

public Rigidbody GetRigidbody{
  get{
  return rb;
}
}
  
public CapsuleCollider GetCollider
{
  get
  {
    return coll;
  }
}

/// <summary>
/// A jointed child's capsule overlaps its parent's at the joint, so their collision is turned off.
/// </summary>
private void Start()
{
  rb = GetComponent<Rigidbody>();
  joint = GetComponent<ConfigurableJoint>();
  coll = GetComponent<CapsuleCollider>();
  if (parentBone != null)
  {
    Physics.IgnoreCollision(coll, parentBone.GetCollider, true);
  }
}

  public void Destroy()
  {
}

  /// <summary>
  /// Reuses an existing collider and rigidbody and adds only missing ones. A bone without a parent
  /// transform gets no joint.
  /// </summary>
  public void Create(ActiveRagdollCreator creator)
  {
    myCreator = creator;

    // TryGetComponent writes the found component into the field, so an existing collider or
    // rigidbody is reused rather than duplicated.
    if (!gameObject.TryGetComponent(out coll))
    {
      coll = gameObject.AddComponent<CapsuleCollider>();
    }
    if (!gameObject.TryGetComponent(out rb))
    {
      rb = gameObject.AddComponent<Rigidbody>();
    }

    // ApplyProperties overwrites this with defaultBoneMass.
    rb.mass = 1;

    // TryGetComponent also fills parentBone, so a parent with no ActiveRagdollBone leaves this
    // bone without a joint.
    if (transform.parent != null && transform.parent.TryGetComponent(out parentBone))
    {
      joint = gameObject.AddComponent<ConfigurableJoint>();
      joint.connectedBody = parentBone.GetRigidbody;
      // Locked linear motion keeps the bone pinned to its parent at the joint; only rotation about
      // the joint's X axis is free, within the limits set in ApplyProperties.
      joint.xMotion = ConfigurableJointMotion.Locked;
      joint.yMotion = ConfigurableJointMotion.Locked;
      joint.zMotion = ConfigurableJointMotion.Locked;
      joint.angularXMotion = ConfigurableJointMotion.Limited;
      joint.angularYMotion = ConfigurableJointMotion.Locked;
      joint.angularZMotion = ConfigurableJointMotion.Locked;
    }
}

  /// <summary>
  /// Each block runs only if its component exists, so a root bone gets collider and mass settings
  /// but no joint settings.
  /// </summary>
  public void ApplyProperties()
  {
    if (coll != null)
    {
      coll.height = myCreator.defaultBoneProperties.defaultCapsuleHeight;
      coll.radius = myCreator.defaultBoneProperties.defaultCapsuleRadius;
      coll.material = myCreator.defaultBoneProperties.physicsMaterial;
    }

    if(rb != null){
    rb.mass = myCreator.defaultBoneProperties.defaultBoneMass;
  }

    if (joint != null)
    {
      SoftJointLimit lowLimitx = new SoftJointLimit
      { 
        limit = myCreator.defaultBoneProperties.minLimitX
      };

      SoftJointLimit highLimitx = new SoftJointLimit
      {
        limit = myCreator.defaultBoneProperties.maxLimitX
      };

      JointDrive xDrive = new JointDrive
      {
        positionSpring = myCreator.defaultBoneProperties.xSpring,
        positionDamper = myCreator.defaultBoneProperties.xDamper,
        maximumForce = myCreator.defaultBoneProperties.xForce
      };

      joint.rotationDriveMode = myCreator.defaultBoneProperties.driveMode;

      joint.lowAngularXLimit = lowLimitx;
      joint.highAngularXLimit = highLimitx;

      joint.angularXDrive = xDrive;
      joint.angularYZDrive = xDrive;
      joint.slerpDrive = xDrive;
      // PositionAndRotation projection corrects both position and angle errors; None leaves the
      // joint uncorrected.
      joint.projectionMode = myCreator.defaultBoneProperties.useProjection ? JointProjectionMode.PositionAndRotation : JointProjectionMode.None;
      joint.projectionDistance = myCreator.defaultBoneProperties.projectionDistance;
      joint.projectionAngle = myCreator.defaultBoneProperties.projectionAngle;
    }
}
}
