using Photon.Pun;
using UnityEngine;

namespace CreatorSpace
{
    public interface IAdoptable : IPunInstantiateMagicCallback
    {
        /// <summary>
        /// Photon calls this on every client that instantiates the object.
        /// </summary>
        void IPunInstantiateMagicCallback.OnPhotonInstantiate(PhotonMessageInfo info)
        {
            Debug.Log("Checking for orphaned adoptable object: " + info.photonView.ViewID);
            // Only the first instantiation item is checked for a token.
            var data = info.photonView.InstantiationData[0];
            AdoptionMagicToken token;

            if (data is AdoptionMagicToken adoptionMagicToken)
            {
                token = adoptionMagicToken;
            }
            else
            {
                // Objects spawned without an adoption token are left alone.
                return;
            }

            // ParentId is the bubble's view ID. If that view is missing here, the object is
            // destroyed on this client only.
            if (PhotonNetwork.GetPhotonView(token.ParentId) is not null)
                //Adopted object was instantiated correctly. Continue with object setup.
                return;
            //No parent object was found with the correct ViewId. Destroy this interloper.
            Debug.LogError("Cleaning up orphaned adoptable object: " + info.photonView.ViewID);
            Object.Destroy(info.photonView.gameObject);
        }
    }
}
