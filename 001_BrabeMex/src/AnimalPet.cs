/*
 * Runs a petting reaction from hand colliders reported by a separate trigger object. Enter and
 * exit events are filtered to colliders tagged "hand" and kept in a set. The first hand starts
 * petting: it plays the noise, enables the look-at IK and sets the target head weight to 1. When
 * the set becomes empty, petting stops: the target weight goes to 0 and the noise stops. Update
 * prunes colliders that vanish without an exit event, so a destroyed hand can still end petting.
 */
using System.Collections;
using System.Collections.Generic;
using RootMotion.FinalIK;
using UnityEngine;
using BrabeMex.Misc;

public class AnimalPet : MonoBehaviour
{
    [SerializeField]
    private Transform headBone;

    [SerializeField]
    private AudioSource noisePlayedWhenPet;

    [SerializeField]
    private LookAtIK lookAtIK;

    [SerializeField]
    private TriggerDelegateObject pettingTrigger;

    private bool isBeingPet;
    private Coroutine petCoroutine;
    private float targetHeadWeight;

    [SerializeField] private float headFollowSpeed = 5f;

    [SerializeField] private float headWeightLerpSpeed = 2f;

    /// <summary>
    /// Hands currently inside the trigger. Petting stays on while this set is non-empty, and a
    /// repeated enter for one collider counts only once.
    /// </summary>
    private HashSet<Collider> collidersInPetTrigger = new HashSet<Collider>();

    private void Start()
    {
        // Handlers are attached in Start, so pettingTrigger must be assigned in the inspector by
        // then.
        pettingTrigger.OnTriggerEnterEvent += CheckTriggerEnter;
        pettingTrigger.OnTriggerExitEvent += CheckTriggerExit;
    }

    private void Update()
    {
        // A collider that is disabled or destroyed inside the trigger sends no exit event.
        if (collidersInPetTrigger.Count > 0
            && collidersInPetTrigger.RemoveWhere(c => c == null || !c.enabled || !c.gameObject.activeInHierarchy) > 0
            && collidersInPetTrigger.Count == 0 && isBeingPet)
        {
            StopPetting();
        }
    }

    private void CheckTriggerEnter(Collider other)
    {
        if (other.gameObject.IsTaggedAs("hand") && !collidersInPetTrigger.Contains(other))
        {
            collidersInPetTrigger.Add(other);
            if (!isBeingPet)
            {
                StartPetting();
            }
        }
    }

    private void CheckTriggerExit(Collider other)
    {
        if (other.gameObject.IsTaggedAs("hand") && collidersInPetTrigger.Contains(other))
        {
            collidersInPetTrigger.Remove(other);
            // Only the last hand leaving stops petting. With two hands inside, one exit leaves a
            // count of 1 and petting goes on.
            if (collidersInPetTrigger.Count == 0 && isBeingPet)
            {
                StopPetting();
            }
        }
    }

    public void StartPetting()
    {
        // Repeat calls return here. Because the method is public, it can also start petting with
        // no collider in the set.
        if (isBeingPet) return;
        if (!noisePlayedWhenPet.isPlaying)
        {
            noisePlayedWhenPet.Play();
        }
        isBeingPet = true;
        lookAtIK.enabled = true;
        targetHeadWeight = 1f;
        if (petCoroutine != null) StopCoroutine(petCoroutine);
    }

    public void StopPetting()
    {
        isBeingPet = false;
        targetHeadWeight = 0f;

        if (petCoroutine != null) StopCoroutine(petCoroutine);

        noisePlayedWhenPet.Stop();
    }

    private IEnumerator HandlePetting()
    {
        if (noisePlayedWhenPet.isPlaying == false)
        {
            noisePlayedWhenPet.Play();
        }

        while (isBeingPet)
        {
            yield return null;
        }

        noisePlayedWhenPet.Stop();
    }
}
