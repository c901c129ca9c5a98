/*
 * Shows a number that the master client redraws at random every second and Photon streams to the
 * other clients, which display what they receive.
 */
using UnityEngine;
using TMPro;
using Photon.Pun;

public class MultiplayerTestScript : MonoBehaviourPunCallbacks, IPunObservable
{
    public TMP_Text TextValue;
    private int randomValue;
    private float _timer = 1;

    private void Update()
    {
        if(PhotonNetwork.IsMasterClient)
        {
            _timer -= Time.deltaTime;

            if (_timer < 0)
            {
                GenerateRandomNumber();
                _timer = 1;
            }

        }
    }

    public void GenerateRandomNumber()
    {
        // The integer overload excludes the upper bound, so values run from 0 to 99.
        randomValue = Random.Range(0, 100);
        TextValue.text = randomValue.ToString();
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if(stream.IsWriting)
        {
            stream.SendNext(randomValue);
        }
        else
        {
            randomValue = (int)stream.ReceiveNext();
            TextValue.text = randomValue.ToString();
        }
    }
}
