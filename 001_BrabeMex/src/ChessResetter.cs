using NaughtyAttributes;
using Photon.Pun;
using UnityEngine;

// ReSharper disable SuggestVarOrType_SimpleTypes

/// <summary>Resets the chess pieces for every player in the room.</summary>
public class ChessResetter : MonoBehaviourPun, TelegramSystem.ILazyTelegram
{
    [SerializeField]
    private GrabbableNetworkController[] chessPieces;

    public void LazyRegister()
    {
        // Reset requests do nothing on a client until this registration has run.
        TelegramSystem.Telegram.Register("reset", photonView, InternalResetGame);
    }

    /// <summary>This is possibly called by the Physical Volume, so to avoid it being called while being called it is replaced by a telegram.</summary>
    public void ResetGame()
    {
        // Sent as a telegram rather than called directly, so every client runs InternalResetGame
        // through the photonView.
        TelegramSystem.PhotonViewExtension.SendTelegram(photonView, "reset", RpcTarget.All);
    }

    /// <summary>
    /// This is the Network-Authorized function to reset the pieces Normally it must be called by the master of the room
    /// but may be called by any clients depending on connection status nonetheless.
    /// </summary>
    private void InternalResetGame()
    {
        foreach (GrabbableNetworkController controller in chessPieces)
        {
            // Releases hands first, so no piece is still held while its transform and kinematic
            // state are restored.
            controller.GetGrabbable.HandsRelease();
            controller.ResetObjectTransform();
            controller.ResetObjectKinematic();
        }
    }
}
