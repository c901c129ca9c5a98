using System;
using Photon.Pun;
using UnityEngine;

namespace CreatorSpace
{
    /// <summary>
    /// Implementers must also be a MonoBehaviour and a SelectionBubble.IPeer. RegisterAdoption,
    /// LateJoinHandler and Dispose cast directly and throw otherwise.
    /// </summary>
    public interface IAdopter : IDisposable
    {
        /// <summary>
        /// Each call adds another OnPlayerJoined subscription, so call it once per instance.
        /// </summary>
        public sealed void RegisterAdoption()
        {
            var peer = (SelectionBubble.IPeer)this;
            peer.RegisterMessage("adopt", new Action<int, object[]>(AdoptionMessage));
            peer.GetBubble().OnPlayerJoined += LateJoinHandler;
        }

        public sealed void Adopt(string prefabName, Vector3 position, Quaternion rotation)
        {
            if (HasAdopted())
            {
                Debug.LogError("Cannot adopt more than one object at a time.");
                return;
            }

            // Unity's null check also rejects a destroyed component.
            if (!(this as MonoBehaviour))
            {
                Debug.LogError("IAdopter must be implemented by a MonoBehaviour to adopt objects.");
                return;
            }

            if (this as SelectionBubble.IPeer is not { } peer)
            {
                Debug.LogError("IAdopter must be implemented by an IPeer to adopt objects.");
                return;
            }

            // The token lets each receiving client check that the parent bubble exists before
            // keeping the adoptee.
            var adoptToken = new AdoptionMagicToken
            {
                ParentId = peer.GetBubble().photonView.ViewID
            };
            var adoptee = PhotonNetwork.Instantiate(prefabName, position, rotation, 0, new object[]
            {
                adoptToken
            });

            var viewId = adoptee.GetPhotonView().ViewID;

            // Every client parents the adoptee when it receives this message.
            peer.Send("adopt", viewId, GetAdoptionData());
        }

        private void AdoptionMessage(int vId, object[] parameters)
        {
            var monoBehaviour = this as MonoBehaviour;
            // The adoptee's view must already exist locally. A missing view throws here.
            var adoptee = PhotonNetwork.GetPhotonView(vId).gameObject;

            if (!monoBehaviour)
            {
                UnityEngine.Object.Destroy(adoptee);
                return;
            }

            if (this as SelectionBubble.IPeer is not { } peer)
            {
                Debug.LogError("IAdopter must be implemented by a SelectionBubble.IPeer to adopt objects.");
                UnityEngine.Object.Destroy(adoptee);
                return;
            }

            var spawnable = peer.GetBubble().Spawnable;
            // Because worldPositionStays is false, the position and rotation given to Adopt end up
            // local to the Spawnable. For example, (0,1,0) sits one unit above it.
            adoptee.transform.SetParent(spawnable.transform, false);

            OnAdopt(adoptee, parameters);
        }

        /// <summary>
        /// Resends "adopt" only to the joining actor so that it also parents the existing adoptee.
        /// </summary>
        private void LateJoinHandler(int actorNumber)
        {
            if (!HasAdopted())
            {
                return;
            }

            var peer = (SelectionBubble.IPeer)this;
            var adoptee = GetAdoptee().GetPhotonView().ViewID;
            peer.Send(actorNumber, "adopt", adoptee, GetAdoptionData());
        }

        /// <summary>
        /// Checks whether this instance has adopted an object.
        /// IAdopters are responsible for tracking whether they have an adoptee; the class
        /// interface does not assume any responsibility on this behavior.
        /// </summary>
        /// <returns>Whether this instance has successfully adopted an object.</returns>
        bool HasAdopted();

        /// <summary>
        /// Gets the GameObject that has been adopted by this instance.
        /// IAdopters are responsible for tracking the adoptee; the class
        /// interface does not assume any responsibility on this behavior.
        /// </summary>
        /// <returns>The GameObject of the object that has been adopted by this IAdopter instance.</returns>
        GameObject GetAdoptee();

        /// <summary>
        /// Gets any additional data needed by an adoptee to configure itself.
        /// </summary>
        /// <returns>Additional data as an array of objects</returns>
        object[] GetAdoptionData();

        /// <summary>
        /// Called when an adoptee has been instantiated and configured.
        /// </summary>
        protected void OnAdopt(GameObject adoptee, object[] data);

        void IDisposable.Dispose()
        {
            ((SelectionBubble.IPeer)this).GetBubble().OnPlayerJoined -= LateJoinHandler;
            // The adoptee is destroyed only on this client.
            if (HasAdopted()) UnityEngine.Object.Destroy(GetAdoptee());
        }
    }
}
