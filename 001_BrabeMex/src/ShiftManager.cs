using System.Collections;
using UnityEngine;

public class ShiftManager : MonoBehaviour
{
    private Animator anim;
    private bool pressed; // Bool for press singular
    private AudioSource sound;
    private KeyAudioManager audioManager;
    /// <summary>
    /// Shared by every key instance, so any shift or caps toggle flips it for the whole keyboard.
    /// </summary>
    private static bool primary; // Static for all scripts use
    private bool capsEnabled; // Checks if caps have been turned on/off - affects alphabet keys only
    private bool shiftEnabled; // Checks if shift has been turned on/off - affects specials only
    public bool isCapsKey;
    private bool keyDown;

    private void Awake()
    {
        audioManager = GameObject.Find("KeyAudioManager").GetComponent<KeyAudioManager>();
        sound = GetComponentInParent<AudioSource>();
        anim = GetComponentInChildren<Animator>();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("KeyboardSelector")) return;
        // Debounces repeated trigger contacts until AnimTimeout clears the flag, about 0.21
        // seconds later.
        if (pressed) return;
        if (isCapsKey)
        {
            capsEnabled = !capsEnabled;
        }
        else if (!isCapsKey)
        {
            shiftEnabled = !shiftEnabled;
        }

        // The animator is set to the state keyDown is about to take, because ShiftKeyboard flips
        // keyDown after this.
        anim.SetBool("Toggle", !keyDown);
        sound.PlayOneShot(audioManager.GetClip());
        pressed = true;
        ShiftKeyboard();
        StartCoroutine(AnimTimeout());
    }

    private IEnumerator AnimTimeout()
    {
        yield return new WaitForSeconds(0.21f);
        pressed = false;
    }

    private void ShiftKeyboard()
    {
        primary = !primary;
        keyDown = !keyDown;
    }

    public void ResetShiftKey()
    { // Called by each key upon useage
        // Only a one-shot shift releases after a key press; caps stays toggled.
        if (!shiftEnabled) return;
        shiftEnabled = !shiftEnabled;
        anim.SetBool("Toggle", !keyDown);
        keyDown = !keyDown;
        primary = !primary;
    }
}
