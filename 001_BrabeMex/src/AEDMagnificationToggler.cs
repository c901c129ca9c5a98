/*
 * Shows or hides a magnified AED canvas through a buffered telegram, with each received call
 * flipping the canvas state.
 */
using Photon.Pun;
using TelegramSystem;
using UnityEngine;

public class AEDMagnificationToggler : MonoBehaviourPunCallbacks, ILazyTelegram
{
    public GameObject AEDMagnifiedCanvas;
    [SerializeField] bool isEnabled = false;

    public void RPC_EnableMagnifiedViewOfAEDInformation()
    {
        // Toggles rather than sets, so the visible state depends on how many calls have run, not
        // on who sent them.
        if(!isEnabled)
        {
            AEDMagnifiedCanvas.SetActive(true);
            isEnabled = true;
        }
        else
        {
            AEDMagnifiedCanvas.SetActive(false);
            isEnabled = false;
        }
    }

    [ContextMenu("Magnify AED Information View")]
    public void EnableMagnifiedViewOfAEDInformation()
    {
        photonView.SendTelegram(
                telegramName: "RPC_EnableMagnifiedViewOfAEDInformation",
                target: RpcTarget.AllBuffered
            );
    }

    public void LazyRegister()
    {
        Telegram.Register("RPC_EnableMagnifiedViewOfAEDInformation", photonView, new System.Action(RPC_EnableMagnifiedViewOfAEDInformation));
    }
}
