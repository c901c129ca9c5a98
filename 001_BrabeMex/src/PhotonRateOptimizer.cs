/*
 * Applies the inspector's send and serialization rates to Photon's global settings, either from an
 * inspector button or on connecting when doOnConnect is set.
 */
using NaughtyAttributes;
using Photon.Pun;
using UnityEngine;

public class PhotonRateOptimizer : MonoBehaviourPunCallbacks
{
    public bool doOnConnect = false;
    public int sendRate = 15;
    public int serialRate = 8;

    public override void OnConnected()
    {
        base.OnConnected();
        if (doOnConnect)
        {
            SetRates();
        }
    }
    [Button(null, EButtonEnableMode.Always)]
    public void SetRates()
    {
        // SendRate is outgoing packages per second, and SerializationRate is how many times per
        // second observed views are written.
        PhotonNetwork.SendRate = sendRate;
        PhotonNetwork.SerializationRate = serialRate;
        Debug.LogWarning($"[{nameof(PhotonRateOptimizer)}] SET THE PHOTON SEND RATE TO {PhotonNetwork.SendRate}");
        Debug.LogWarning($"[{nameof(PhotonRateOptimizer)}] SET THE PHOTON SERIALIZATION RATE TO {PhotonNetwork.SerializationRate}");
    }
}
