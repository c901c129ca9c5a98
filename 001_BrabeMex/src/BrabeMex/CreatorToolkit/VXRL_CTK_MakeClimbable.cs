/*
 * Wraps this object in an instance of the climbable grab prefab from the toolkit links, logging an
 * error and doing nothing if the prefab cannot be found.
 */
using UnityEngine;

namespace BrabeMex.CreatorToolkit
{
    public class VXRL_CTK_MakeClimbable : CreatorToolkitBehaviour
    {
        public override int InitializationOrder => 100;

        protected override void OnInitializeToolkit()
        {
            var links = CreatorToolkitLinks.Load();
            var prefab = links == null ? null : links.GrabPrefabClimbable;
            if (prefab == null)
            {
                Debug.LogError("Creator Toolkit could not find the climbable grab prefab.", this);
                return;
            }

            CreatorToolkitInitialization.InitializeUnderSafetyParent(transform, safetyParent =>
            {
                var instance = Instantiate(prefab, safetyParent);
                // Reparenting with worldPositionStays true keeps this object's world position and
                // rotation under the new instance.
                transform.SetParent(instance.transform, true);
                instance.Initialize(GetComponent<Rigidbody>());
            });
        }
    }
}
