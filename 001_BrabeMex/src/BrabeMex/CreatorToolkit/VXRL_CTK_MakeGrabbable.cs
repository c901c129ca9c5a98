/*
 * Wraps this object in an instance of a grab prefab from the toolkit links: the networked or
 * non-networked one, depending on the inspector flag. In the networked case, the instance's
 * PhotonView is given a view ID through the toolkit initialization helper.
 */
using Photon.Pun;
using UnityEngine;

namespace BrabeMex.CreatorToolkit
{
    public class VXRL_CTK_MakeGrabbable : CreatorToolkitBehaviour
    {
        [SerializeField]
        private bool networked = true;

        public override int InitializationOrder => 100;

        protected override void OnInitializeToolkit()
        {
            var links = CreatorToolkitLinks.Load();
            var prefab = links == null ? null : (networked ? links.GrabPrefabNetworked : links.GrabPrefabNonNetworked);
            if (prefab == null)
            {
                Debug.LogError(networked
                    ? "Creator Toolkit could not find the networked grab prefab."
                    : "Creator Toolkit could not find the non-networked grab prefab.",
                    this);
                return;
            }

            CreatorToolkitInitialization.InitializeUnderSafetyParent(transform, safetyParent =>
            {
                var instance = Instantiate(prefab, safetyParent);
                transform.SetParent(instance.transform, true);
                // Passes this object's Rigidbody, which is null if the object has none.
                instance.Initialize(GetComponent<Rigidbody>());

                if (networked)
                {
                    // A networked prefab without a PhotonView is left without an assigned view ID.
                    var photonView = instance.GetPhotonView();
                    if (photonView != null)
                        CreatorToolkitInitialization.AssignNextViewId(photonView);
                }
            });
        }
    }
}
