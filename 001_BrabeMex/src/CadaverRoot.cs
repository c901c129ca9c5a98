/*
 * Switches a body between an animated lift and physics. BeginLift makes the weight colliders
 * triggers, enables the Animator with the "doLift" trigger and makes every child Rigidbody
 * kinematic so the animation moves them. EndLift reverses each of those steps, stops the lift
 * sound and hands the bodies back to physics. ToggleLift uses isLifting to choose between the two.
 */
using NaughtyAttributes;
using UnityEngine;

public class CadaverRoot : MonoBehaviour
{
    private Animator anim;
    private Rigidbody[] bodies;
    [SerializeField] private BoxCollider[] weightColliders;
    [SerializeField] private AudioSource liftSound;
    private bool isLifting;

    private void Awake()
    {
        // Rigidbodies are collected once here, so bodies added later are not affected by
        // SetKinematic.
        bodies = GetComponentsInChildren<Rigidbody>();
        anim = GetComponent<Animator>();
    }


    public void SetKinematic(bool isKinematic)
    {
        foreach(var body in bodies)
        {
            body.isKinematic = isKinematic;
        }
    }

    [Button]
    public void BeginLift()
    {
        foreach (var coll in weightColliders)
        {
            coll.isTrigger = true;
        }

        anim.enabled = true;
        anim.SetTrigger("doLift");
        SetKinematic(true);
        isLifting = true;
    }

    [Button]
    public void EndLift()
    {
        foreach (var coll in weightColliders)
        {
            coll.isTrigger = false;
        }

        anim.SetTrigger("stopLift");
        anim.enabled = false;

        SetKinematic(false);
        liftSound.Stop();
        isLifting = false;
    }

    public void ToggleLift()
    {
        if(isLifting)
        {
            EndLift();
        }
        else
        {
            BeginLift();
        }
    }

    public void PlayLiftSound()
    {
        liftSound.Play();
    }
}
