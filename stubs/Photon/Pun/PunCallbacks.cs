// Stands in for Photon.Pun's IPhotonViewCallback and IPunOwnershipCallbacks (005's Interfaces.cs declares the view callbacks that derive from the first).
using Photon.Realtime;

namespace Photon.Pun
{
    public interface IPhotonViewCallback { }

    public interface IPunOwnershipCallbacks
    {
        void OnOwnershipRequest(PhotonView targetView, Player requestingPlayer);
        void OnOwnershipTransfered(PhotonView targetView, Player previousOwner);
        void OnOwnershipTransferFailed(PhotonView targetView, Player senderOfFailedRequest);
    }
}
