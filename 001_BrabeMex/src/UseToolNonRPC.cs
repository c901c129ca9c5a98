/*
 * Sets an Animator bool and plays one-shot clips when a tool is used or released, and keeps a held
 * flag that raises onHeld.
 */
using UnityEngine;
using UnityEngine.Events;

public class UseToolNonRPC : MonoBehaviour
{
    [SerializeField] Animator Anim;
    [SerializeField] string AnimCommand;
    [SerializeField] AudioClip UseSound;
    [SerializeField] AudioClip UnuseSound;
    AudioSource SoundEffectEmitter;
    private bool isHeld = false;
    public UnityEvent onHeld;

    private void OnEnable()
    {
        // The AudioSource is looked up on this GameObject each time the component is enabled.
        if (GetComponent<AudioSource>() != null)
            SoundEffectEmitter = GetComponent<AudioSource>();
    }

    public void Use()
    {
        Anim.SetBool(AnimCommand, true);
        if (UseSound != null)
            SoundEffectEmitter.PlayOneShot(UseSound);
    }

    public void Unuse()
    {
        Anim.SetBool(AnimCommand, false);
        if (UnuseSound != null)
            SoundEffectEmitter.PlayOneShot(UnuseSound);
    }

    public void SetHeld(bool value)
    {
        isHeld = value;
        // onHeld is raised on every call with true, even repeated ones, and setting false raises
        // nothing.
        if (isHeld == true)
            onHeld.Invoke();
    }

    public bool GetHeld()
    {
        return isHeld;
    }
}
