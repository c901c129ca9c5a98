/*
 * Maps the turn of a dial to one entry of valuesArray and shows it in Joules. Only the owner reads
 * the rotation; it sends the chosen index over the photon stream, and other clients display the
 * received index.
 */
using Autohand;
using Photon.Pun;
using TelegramSystem;
using TMPro;
using UnityEngine;

public class AEDDialModifier : MonoBehaviourPunCallbacks, IPunObservable
{
    public float rotationStep = 5f;
    public float[] valuesArray = new float[] { 2f, 3f, 5f, 7f, 10f, 20f, 30f, 50f, 70f, 100f, 150f, 200f, 300f, 360f };
    public TMP_Text[] EnergyOutput;
    public Transform targetTransform;
    private Quaternion initialRotation;
    private int currentIndex = 0;

    private void Awake()
    {
        foreach(var text in EnergyOutput)
        {
            text.text = $"{valuesArray[0]} Joules";
        }
    }

    private void Start()
    {
        // The rotation at Start is the zero point for the index.
        initialRotation = targetTransform.rotation;
    }

    private void Update()
    {
        if (photonView.IsMine)
        {
            // Each rotationStep degrees past the start advances one entry; e.g. 23 degrees gives
            // floor(4.6) = 4, which is 10 Joules, and a negative difference is clamped to 0.
            int newIndex = Mathf.FloorToInt((targetTransform.rotation.eulerAngles.y - initialRotation.eulerAngles.y) / rotationStep);

            if (newIndex != currentIndex)
            {
                currentIndex = Mathf.Clamp(newIndex, 0, valuesArray.Length - 1);
                Debug.Log("Value changed to: " + valuesArray[currentIndex]);

                foreach(var text in EnergyOutput)
                {
                    text.text = $"{valuesArray[currentIndex]} Joules";
                }
            }
        }
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {
            stream?.SendNext(currentIndex);
        }
        else
        {
            currentIndex = (int)stream?.ReceiveNext();

            foreach (var text in EnergyOutput)
            {
                text.text = $"{valuesArray[currentIndex]} Joules";
            }
        }
    }
}
