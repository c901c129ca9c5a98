/*
 * When EnableUI is called, triggers the "open" animation, plays a sound, makes the book grabbable,
 * unmutes the wire audio, advances the hint and shows the book note.
 */
using UnityEngine;

namespace VXR{
public class EnableCompleteUI : MonoBehaviour
{
    [SerializeField] GameObject completeUI;
    [SerializeField] Animator animator;
    [SerializeField] AudioSource audioSource;
    [SerializeField] Autohand.Grabbable grabbable;
    [SerializeField] AudioSource wireAudio;
    [SerializeField] HintManager hintManager;
    [SerializeField] GameObject bookNote;

    /* 
     * Play animation and sound
     * Make book grabbable
     * Unmute book wire audio
     */
    public void EnableUI(){
        animator.SetTrigger("open");

        audioSource.Play();

        // The book can only be picked up once this has run.
        grabbable.enabled = true;

        wireAudio.mute = false;

        hintManager.UpdateHint();

        bookNote.SetActive(true);
    }
}
}
