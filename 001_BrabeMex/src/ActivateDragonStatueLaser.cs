/*
 * Public hooks for the dragon statue: one plays clip 0, one plays clip 1 and enables the laser
 * object, and FennoLin fires the door Animator's "Open" trigger.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ActivateDragonStatueLaser : MonoBehaviour
{
    [SerializeField]
    GameObject StatueLaser;

    [SerializeField]
    AudioSource audioSource;
    [SerializeField]
    AudioClip[] audioClips;
    [SerializeField]
    Animator Door;
    public void ActivateStoneMovementSound()
    {
        // audioClips needs at least two entries, because index 0 and index 1 are both read.
        audioSource.PlayOneShot(audioClips[0]);
    }
    public void ActivateStatueLaser()
    {
        audioSource.PlayOneShot(audioClips[1]);
        StatueLaser.SetActive(true);
    }

    public void FennoLin()
    {
        Door.SetTrigger("Open");
    }
}
