/*
 * Opens the container the first time it is grabbed. The lid spins off, is detached as a free
 * physics object that can be grabbed, and the pour trigger is enabled.
 */
using System.Collections;
using System.Collections.Generic;
using Autohand;
using NaughtyAttributes;
using UnityEngine;

public class IodineContainer : MonoBehaviour
{
    [Header("Lid")]
    [SerializeField] GameObject lid;
    [SerializeField] Vector3 rotateAxis;
    [SerializeField] LeanTweenType tweenType;
    [Header("Audio")]
    [SerializeField] AudioSource lidAudioSource;
    [SerializeField] AudioClip lidTwistAudioClip;
    [SerializeField] AudioClip lidPopAudioClip;
    Grabbable grabComponent;
    [SerializeField] GameObject pourTrigger;
    bool hasBeenGrabbed = false;

    [Button("LidTest")]
    void Test()
    {
        RemoveLid();
    }
    private void Start()
    {
        grabComponent = GetComponent<Grabbable>();
        grabComponent.OnGrabEvent += OnGrab;
    }

    void OnGrab(Hand hand, Grabbable grab)
    {
        RemoveLid();
    }
    void RemoveLid()
    {
        // The flag limits lid removal to one time, for the grab and for the inspector test button
        // alike.
        if (!hasBeenGrabbed)
        {
            hasBeenGrabbed = true;
            lidAudioSource.PlayOneShot(lidTwistAudioClip);
            // The lid turns 180 degrees about rotateAxis over 1 s; AfterSpin is scheduled for the
            // same 1 s so the lid detaches as the spin ends.
            LeanTween.rotateAroundLocal(lid, rotateAxis, 180f, 1f).setEase(tweenType);
            LeanTween.delayedCall(1, () => AfterSpin());
        }
    }

    void AfterSpin()
    {
        // Unparenting first lets the new Rigidbody move the lid on its own, away from the
        // container.
        lid.transform.parent = null;
        Rigidbody lidRB = lid.AddComponent<Rigidbody>();
        Grabbable lidGrab = lid.AddComponent<Grabbable>();
        lidGrab.body = lidRB;
        lidAudioSource.PlayOneShot(lidPopAudioClip);
        // The small upward impulse and torque make the lid pop and tumble off before the player
        // grabs it.
        lidRB.AddForce(new Vector3(0.05f, 0.2f, 0f), ForceMode.Impulse);
        lidRB.AddTorque(new Vector3(0.05f, 0.1f, 0f), ForceMode.Impulse);
        pourTrigger.SetActive(true);
    }

    IEnumerator RemoveLidCoroutine()
    {

        Rigidbody lidRB = lid.AddComponent<Rigidbody>();
        lidRB.AddTorque(Vector3.up * 10, ForceMode.Acceleration);
        yield return new WaitForSeconds(5);
        lidRB.AddForce(new Vector3(0.5f, 1, 0f), ForceMode.Impulse);

    }

}
