/*
 * Opens the door once: the first collision from a rigidbody tagged as a hand plays a sound, hides
 * an optional object, and one second later rotates the door over three seconds.
 */
using NaughtyAttributes;
using UnityEngine;
using BrabeMex.Misc;

public class DoorKnock : MonoBehaviour
{
    private bool canKnock = true;
    [SerializeField] private Transform endTransform;
    [SerializeField] private AudioSource doorOpenAudioSource;
    [SerializeField] private GameObject setInactivateAfterKnock;
    private void OnCollisionEnter(Collision collision)
    {
        if (canKnock && collision.rigidbody.gameObject.IsTaggedAs("hand"))
        {
            // Never reset, so every later hit is ignored.
            canKnock = false;
            LeanTween.delayedCall(1f, StartDoorLerp);
            doorOpenAudioSource.Play();
            if (setInactivateAfterKnock)
            {
                setInactivateAfterKnock.SetActive(false);
            }
        }
    }

    [Button]
    private void StartDoorLerp()
    {
        LeanTween.rotate(gameObject, endTransform.rotation.eulerAngles, 3f);
    }
}
