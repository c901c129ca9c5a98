/*
 * Points a character's look-at follow target at people near it. When the player enters or leaves
 * this trigger, the main camera is added to or removed from a shared target list. A looping
 * coroutine picks a random target from that list at random intervals. When a target is removed,
 * the follow target goes back to lookForward. Setting forceAttention pauses the random picking and
 * leaves the current follow target as it is.
 */
using UnityEngine;
using CW.Common;
using System.Collections;
using UnityEngine.Events;
using UnityEngine.Animations;
using Autohand;
using System.Collections.Generic;
using RootMotion.FinalIK;

public class AIAttentionController : MonoBehaviour
{

    /// <summary>
    /// Targets picked from at random; the Contains checks in the trigger handlers keep the camera
    /// in this list at most once.
    /// </summary>
    List<Transform> targets = new List<Transform>();
    [SerializeField] private LookAtIK lookAtIK;
    [SerializeField] private CwFollow ikFollow;
    [SerializeField] private Transform lookForward;


    public UnityEvent onAttention;
    public UnityEvent onNoAttention;

    Coroutine attentionRoutine;
    Camera _mainCam;
    public bool forceAttention = false;
    public Transform forcedTarget;



    private void Awake()
    {
        _mainCam = Camera.main;
    }

    private void OnEnable()
    {
        // Stopping any earlier handle first keeps a single AttentionRoutine running when OnEnable
        // runs again.
        if (attentionRoutine != null) StopCoroutine(attentionRoutine);
        attentionRoutine = StartCoroutine(AttentionRoutine());
    }

    public void ForceTarget(Transform transform)
    {
        forceAttention = true;
    }

    public void StopForceTarget()
    {
        forceAttention = false;
    }

    public void AddTarget(Transform target)
    {
        Debug.Log("Add target");
        ConstraintSource newSource = new ConstraintSource();
        newSource.sourceTransform = target;
        targets.Add(target);
        // onAttention is raised on every add, not only when the list goes from empty to one.
        onAttention?.Invoke();
    }

    public void RemoveTarget(Transform target)
    {
        Debug.Log("remove target");

        targets.Remove(target);
        // The follow target resets to lookForward even when other targets remain; the routine then
        // picks one of them on its next pick, which can be up to 3 seconds later.
        ikFollow.Target = lookForward;

        if (targets.Count == 0)
        {
            Debug.Log("no targets");
            ikFollow.Target = lookForward;
            onNoAttention?.Invoke();
        }
    }

    /// <summary>
    /// This routine is started when the component is enabled. When running, it retargets every 0.1 to 3
    /// seconds and idles while attention is forced or no targets are in range.
    /// </summary>
    IEnumerator AttentionRoutine()
    {
        while (true)
        {
            if (forceAttention)
            {
                yield return null;
                continue;
            }

            if (targets.Count == 0)
            {
                yield return null;
                continue;
            }
            // The int overload of Random.Range excludes its upper bound, so with 2 targets the
            // index is 0 or 1.
            int targetIndex = UnityEngine.Random.Range(0, targets.Count);
            ikFollow.Target = targets[targetIndex].transform;
            // The float overload includes both ends, so each pick holds for 0.1 to 3 seconds.
            yield return new WaitForSeconds(UnityEngine.Random.Range(.1f, 3));
        }

    }

    private void OnTriggerEnter(Collider other)
    {
        // Colliders without an attached Rigidbody are ignored, and the tag is checked on the
        // Rigidbody's object, not on the collider's own object.
        if (other.attachedRigidbody == null) return;
        if(other.attachedRigidbody.CompareTag("Player") && !targets.Contains(_mainCam.transform))
        {
            // The target added is the main camera cached in Awake, not the collider that entered.
            AddTarget(_mainCam.transform);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.attachedRigidbody == null) return;
        if (other.attachedRigidbody.CompareTag("Player") && targets.Contains(_mainCam.transform))
        {
            RemoveTarget(_mainCam.transform);
        }
    }


}
