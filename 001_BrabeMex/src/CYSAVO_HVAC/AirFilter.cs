/*
 * Switches a configurable joint between states by setting its motion axes. Release frees linear Y
 * and Z and all three angular axes, and leaves X as it was. Locking on an axis first snaps the
 * joint's object to this component's pose, then locks every axis but Y. Full locking locks all
 * six. Nothing here orders the calls, so the joint keeps whatever the last call set.
 */
using UnityEngine;

namespace CYSAVO_HVAC
{
    public class AirFilter : MonoBehaviour
    {
        [SerializeField] private ConfigurableJoint filterJoint;

        public void ReleaseFilter()
        {
           filterJoint.yMotion = ConfigurableJointMotion.Free;
           filterJoint.zMotion = ConfigurableJointMotion.Free;
           filterJoint.angularXMotion = ConfigurableJointMotion.Free;
           filterJoint.angularYMotion = ConfigurableJointMotion.Free;
           filterJoint.angularZMotion = ConfigurableJointMotion.Free;
        }

        public void LockFilterOnAxis()
        {
           // The snap happens before locking so the filter settles at this object's pose rather
           // than where it was released. Y motion keeps its earlier setting, so after
           // ReleaseFilter the filter can still slide along Y.
           filterJoint.transform.position = transform.position;
           filterJoint.transform.rotation = transform.rotation;

           filterJoint.xMotion = ConfigurableJointMotion.Locked;
           filterJoint.zMotion = ConfigurableJointMotion.Locked;
           filterJoint.angularXMotion = ConfigurableJointMotion.Locked;
           filterJoint.angularYMotion = ConfigurableJointMotion.Locked;
           filterJoint.angularZMotion = ConfigurableJointMotion.Locked;
        }

        public void LockFilter()
        {
           filterJoint.xMotion = ConfigurableJointMotion.Locked;
           filterJoint.yMotion = ConfigurableJointMotion.Locked;
           filterJoint.zMotion = ConfigurableJointMotion.Locked;
           filterJoint.angularXMotion = ConfigurableJointMotion.Locked;
           filterJoint.angularYMotion = ConfigurableJointMotion.Locked;
           filterJoint.angularZMotion = ConfigurableJointMotion.Locked;
        }
    }
}
