/*
 * Opens a door: CheckKeyHole, also reachable through an inspector test button, tweens the right
 * door to a local yaw of 120 degrees over 3 seconds, plays the first clip and calls UpdateHint on
 * the hint manager at most once per run.
 */
using UnityEngine;
using NaughtyAttributes;
using VXR;

public class FennoLin : MonoBehaviour
{
    [SerializeField]
    private Autohand.PlacePoint keyHole;

    [SerializeField]
    private Rigidbody rb;

    [SerializeField]
    private HintManager hintManager;

    public Animator anim;
    public AudioSource aud;
    public AudioClip[] audClips;
    bool hintUpdated = false;

    [SerializeField]
    private GameObject doorRight;

    [Button("TEST OPEN DOORS")]
    void TestOpen()
    {
        CheckKeyHole();
    }

    private void Start()
    {
        hintUpdated = false;
    }

    void OpenMansionDoor()
    {
        anim.SetBool("open", true);
        // Without an audio source the door opens silently.
        if (aud != null)
        {
            aud.clip = audClips[0];
            aud.Play();
        }
    }

    public void CheckKeyHole()
    {
        // rotateLocal aims at an absolute local rotation, so repeated calls leave the door at 120
        // degrees instead of turning it further.
        LeanTween.rotateLocal(doorRight, new Vector3(0, 120, 0), 3);
        if (aud != null)
        {
            aud.clip = audClips[0];
            aud.Play();
        }

        if(!hintUpdated)
        {
            hintManager.UpdateHint();
            hintUpdated = true;
        }
    }
}
