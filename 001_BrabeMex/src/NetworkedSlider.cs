/*
 * Synchronises a UI slider over Photon: the owner writes the slider value when it moves past
 * syncThreshold, and other clients apply the value they receive. Pressing the slider on a client
 * that doesn't own it requests ownership, so that client becomes the writer.
 */
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using UnityEngine.EventSystems;

public class NetworkedSlider : MonoBehaviourPun, IPunObservable, IPointerDownHandler
{
    [SerializeField] private Slider slider;
    [SerializeField] private float syncThreshold = 0.01f;
    private float lastSentValue;
    private float lastReceivedValue;

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting) // Sending data to others
        {
            float currentValue = slider.value;
            // With the default 0.01, a move from 0.50 to 0.505 is not written, while a move from
            // 0.50 to 0.52 is.
            if (Mathf.Abs(currentValue - lastSentValue) > syncThreshold)
            {
                stream.SendNext(currentValue);
                lastSentValue = currentValue;
            }
        }
        else // Receiving data from others
        {
            float receivedValue = (float)stream.ReceiveNext();
            if (Mathf.Abs(receivedValue - lastReceivedValue) > syncThreshold)
            {
                slider.SetValueWithoutNotify(receivedValue);
                lastReceivedValue = receivedValue;
            }
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!photonView.IsMine)
        {
            photonView.RequestOwnership();
        }
    }
}
