/*
 * Sends encoded image bytes to every client under the telegram name "SyncTexture", buffered for
 * players who join later, and rebuilds a Texture2D from them on receipt.
 */
using Photon.Pun;
using UnityEngine;
using TelegramSystem;

public class SyncTexture : MonoBehaviourPun, ILazyTelegram
{

    public Texture2D textureToSync;

    public void LazyRegister()
    {
        Telegram.Register("SyncTexture",photonView, new System.Action<byte[]>(SetTexture_Network));
    }

    private void SetTexture_Network(byte[] TextureToSync)
    {
        var TTS = TextureToSync;
        Texture2D newTexture2D = new Texture2D(2, 2);
        // LoadImage resizes the texture to the decoded image, so the 2x2 size does not remain.
        newTexture2D.LoadImage(TTS);
        textureToSync = newTexture2D;
        Debug.Log("RECIEVE Texture: ");

    }

    public void WriteTexture(byte[] textureBytes)
    {

        photonView.SendTelegram("SyncTexture",RpcTarget.AllBuffered, textureBytes);
    }
}
