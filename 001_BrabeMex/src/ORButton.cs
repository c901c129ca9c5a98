/*
 * A momentary button: a hand entering its trigger invokes onPressed, plays the push animation and
 * plays the click sound, and Host_Activate buttons react only on the master client. Start only
 * caches this object's AudioSource.
 */
using Immersive.Tool;
using Obi;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;

public class ORButton : MuseumButton
{
    protected override void Start ()
    {
        buttonClickAudio = gameObject.GetComponent<AudioSource> ();
    }

    public void Activate ()
    {
        // Nothing in this class sets isActive, so the animation check is what keeps presses from
        // overlapping.
        if (!isActive && !meshObject.isAnimating)
        {
            PlayColorFlashPush();
            PlayClickSound();
        }
    }

    void OnTriggerEnter(Collider other)
    {
        HandleCollision(other);
    }

    private void PlayColorFlashPush ()
    {
        meshObject.Push ();
    }

    protected override void HandleCollision (Collider other)
    {
        if (other.gameObject.layer == handsLayer)
        {
            if (buttonType == ButtonType.Host_Activate)
            {
                if (PhotonNetwork.IsMasterClient)
                {
                    onPressed.Invoke ();
                    Activate ();
                }
            }
            else
            {
                onPressed.Invoke ();
                Activate ();
            }
        }
    }
}
