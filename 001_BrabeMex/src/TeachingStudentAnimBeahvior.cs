/*
 * Drives a seated student avatar's Animator from outside events. It waits until the agent's avatar
 * root has children, takes the Animator below it, and subscribes to the agent's speaking and
 * action events. It then runs two endless coroutines: one slowly drifts the idle and worksheet
 * speed parameters toward random targets, and the other now and then crosses the legs. Worksheet
 * mode attaches a pencil to a thumb bone, clears the other bools and turns off head and eye
 * look-at. Update restarts initialization, or picks up the Animator again, whenever the Animator
 * is missing.
 */
using System.Collections;
using UnityEngine;
using BRATAREL;
using RootMotion.FinalIK;
using NaughtyAttributes;

public class TeachingStudentAnimBeahvior : AgentBehavior
{
    [SerializeField] private AIStudentController studentController;

    [SerializeField] private CustomAnimationController customAnimationController;
    [SerializeField] private int baseLayerIndex;
    [SerializeField] private LookAtIK lookAtIK;
    [SerializeField] private Transform pencilTransform;

    /// <summary>
    /// Applied as the pencil's local pose under the thumb bone; the rotation is Euler angles in
    /// degrees.
    /// </summary>
    private Vector3 pencilLocalPosition = new(0.2162f, 0.96750f, 0.46780f);

    private Vector3 pencilLocalRotation = new(71.683f, 139.911f, 0.943f);

    private Vector3 pencilLocalScale = new(104.59080f, 104.59080f, 104.59080f);

    [Header("Cross-legs timing")]
    [SerializeField] private Vector2 gapBetweenCrossLegsAttempts = new(30f, 45f);
    [SerializeField] private Vector2 crossedHoldTime = new(25f, 90f);
    /// <summary>
    /// An attempt goes ahead only when Random.value is at or below this value, so 0.6 lets about
    /// 60% of attempts through.
    /// </summary>
    [SerializeField, Range(0f, 1f)] private float crossLegsAttemptChance = 0.6f;

    [Header("Animator/States")]
    [SerializeField] private string idleTag = "Idle";
    [SerializeField] private string crossParam = "CrossLegs";
    [SerializeField] private string talkingParam = "IsTalking";
    [SerializeField] private string handParam = "HandRaised";
    [SerializeField] private string deskWorkParam = "DoingDeskWork";

    private Animator anim;
    private Coroutine crossRoutine;

    private float idleSpeedTarget = 1.0f;
    private float worksheetSpeedTarget = 1.0f;
    /// <summary>
    /// True while InitializationRoutine is waiting for the avatar, so Update does not start another
    /// one.
    /// </summary>
    private bool inRoutine;

    private int idleSpeedId;
    private int isTalkingId;
    private int handRaisedId;
    private int crossLegsId;
    private int worksheetId;

    private Coroutine idleSpeedRoutine;

    private const string PENCIL_PARENT_BONE_NAME = "RightHandThumb4";

    void Awake()
    {
        // Subscribed in Awake, so hand events can arrive before initialization; RaiseHand defers
        // them in that case.
        studentController.OnRaiseHand += RaiseHand;
        studentController.OnLowerHand += LowerHand;


        idleSpeedId = Animator.StringToHash("IdleSpeed");
        isTalkingId = Animator.StringToHash("IsTalking");
        handRaisedId = Animator.StringToHash("HandRaised");
        crossLegsId = Animator.StringToHash("CrossLegs");
        worksheetId = Animator.StringToHash("WorksheetSpeed");
    }

    public override void Initialize(Agent agent)
    {
        StartCoroutine(InitializationRoutine(agent));
    }

    private void OnEnable()
    {
        StartCoroutine(InitializationRoutine(studentController.agent));
    }

    IEnumerator InitializationRoutine(Agent agent)
    {
        // On a repeat run this only restarts the cross-legs driver, which OnDisable stops.
        if (isInitialized)
        {
            if (crossRoutine == null) crossRoutine = StartCoroutine(CrossLegsDriver());
            yield break;
        }
        inRoutine = true;

        // Polled each frame until the agent has an avatar root with at least one child.
        yield return new WaitUntil(() => agent && agent.avatarRoot && agent.avatarRoot.childCount > 0);

        anim = agent.avatarRoot.GetComponentInChildren<Animator>(true);
        // Root motion is off, so the clips do not move the avatar's transform.
        anim.applyRootMotion = false;

        agent.OnStartSpeaking.AddListener(StartTalking);
        agent.OnStopSpeaking.AddListener(StopTalking);
        agent.onAction.AddListener(SetTrigger);

        // The null checks stop repeated runs, from Initialize and OnEnable, from stacking copies
        // of the drivers.
        if (crossRoutine == null) crossRoutine = StartCoroutine(CrossLegsDriver());
        if (idleSpeedRoutine == null) idleSpeedRoutine = StartCoroutine(IdleSpeedDriver());

        inRoutine = false;
        base.Initialize(agent);
    }

    /// <summary>
    /// NaughtyAttributes shows this as an inspector button; it rebinds the Animator and jumps layer
    /// 0 to the desk-work state at time zero.
    /// </summary>
    [Button()] 
    void Test()
    {
        anim.Rebind();
        anim.Update(0f);
        anim.Play("Idle Sit Desk Work", 0, 0f);
        anim.Update(0f);
    }

    IEnumerator IdleSpeedDriver()
    {
        while (true)
        {
            idleSpeedTarget = UnityEngine.Random.Range(0.85f, 1.05f);
            worksheetSpeedTarget = UnityEngine.Random.Range(0.5f, 1.5f);
            float hold = UnityEngine.Random.Range(6f, 12f);
            float t = 0f;
            while (t < hold)
            {
                // Ends the driver once the Animator has been destroyed.
                if (!anim)
                {
                    yield break;
                }

                float cur = anim.GetFloat(idleSpeedId);
                // Moves at 0.15 per second, so going from 1.0 to 0.85 takes one second, and a
                // worksheet change from 1.0 to 1.5 takes about 3.3 seconds, within the 6 to 12
                // second hold.
                float next = Mathf.MoveTowards(cur, idleSpeedTarget, Time.deltaTime * 0.15f);
                if (!Mathf.Approximately(next, cur)) anim.SetFloat(idleSpeedId, next);

                float worksheetCur = anim.GetFloat(worksheetId);
                float worksheetNext = Mathf.MoveTowards(worksheetCur, worksheetSpeedTarget, Time.deltaTime * 0.15f);
                if (!Mathf.Approximately(worksheetNext, worksheetCur)) anim.SetFloat(worksheetId, worksheetNext);

                t += Time.deltaTime;
                yield return null;
            }
        }
    }


    IEnumerator CrossLegsDriver()
    {
        while (true)
        {
            // Any failed check below goes back to this wait, so each attempt costs a full random
            // gap.
            yield return new WaitForSeconds(UnityEngine.Random.Range(gapBetweenCrossLegsAttempts.x, gapBetweenCrossLegsAttempts.y));
            if (!anim)
            {
                continue;
            }

            if (!IsInIdle())
            {
                continue;
            }

            if (anim.GetBool(talkingParam))
            {
                continue;
            }

            if (anim.GetBool(handParam))
            {
                continue;
            }

            if (UnityEngine.Random.value > crossLegsAttemptChance)
            {
                continue;
            }

            if (anim.GetBool(crossParam))
            {
                continue;
            }

            anim.SetBool(crossParam, true);
            // Waits one frame after setting the bool before the hold starts counting.
            yield return null;
            float t = 0f;
            float hold = UnityEngine.Random.Range(crossedHoldTime.x, crossedHoldTime.y);
            while (t < hold)
            {
                // The hold ends early if the base layer leaves an idle-tagged state or the student
                // starts talking or raising a hand.
                if (!IsInIdle() || anim.GetBool(isTalkingId) || anim.GetBool(handRaisedId))
                {
                    break;
                }

                t += Time.deltaTime;
                yield return null;
            }

            // Runs after a full hold or an early break, so the legs are always uncrossed before
            // the next gap.
            if (anim.GetBool(crossLegsId))
            {
                anim.SetBool(crossLegsId, false);
            }
        }
    }


    private bool IsInIdle()
    {
        if (!anim)
        {
            return false;
        }

        // Only the current state's tag is checked, so during a transition the source state
        // decides.
        return anim.GetCurrentAnimatorStateInfo(baseLayerIndex).IsTag(idleTag);
    }


    public void SetTrigger(string trigger)
    {
        anim.ResetTrigger(trigger);
        anim.SetTrigger(trigger);
    }

    public void RaiseHand(AIStudentController controller)
    {
        // Before initialization, the raise is retried by RaiseHandWhenReady once initialization is
        // done, plus one second.
        if (!isInitialized)
        {
            StartCoroutine(RaiseHandWhenReady());
            return;
        }
        
        anim.SetBool(handParam, true);
    }

    public void LowerHand(AIStudentController controller)
    {
        if (anim) anim.SetBool(handParam, false);
    }

    public void StartTalking()
    {
        anim.SetBool(talkingParam, true);
    }

    public void StopTalking()
    {
        anim.SetBool(talkingParam, false);
    }


    IEnumerator RaiseHandWhenReady()
    {
        yield return new WaitUntil(() => isInitialized);
        yield return new WaitForSeconds(1f);

        // The controller argument is not read by RaiseHand, so passing null is harmless.
        RaiseHand(null);
    }

    public void EnableWorksheetBehavior()
    {
        // Searches the whole hierarchy under the Animator, depth first, for the thumb bone.
        Transform child = FindChildByName(anim.transform, PENCIL_PARENT_BONE_NAME);

        if (child != null)
        {
            // Reparenting keeps the world pose, so the local pose is set right after it.
            pencilTransform.parent = child;
            pencilTransform.localPosition = pencilLocalPosition;
            pencilTransform.localRotation = Quaternion.Euler(pencilLocalRotation);
            pencilTransform.localScale = pencilLocalScale;
            pencilTransform.gameObject.SetActive(true);

            // Clears the other bools so the desk-work state has nothing competing with it.
            anim.SetBool(talkingParam, false);
            anim.SetBool(handParam, false);
            anim.SetBool(crossParam, false);
            anim.SetBool(deskWorkParam, true);

            SetHeadAndEyeIKActive(false);
        }
        else
        {
            Debug.LogError($"THUMB BONE with name {PENCIL_PARENT_BONE_NAME} not found! Cannot activate pencil.");
        }
    }

    public void DisableWorksheetBehavior()
    {
        // The pencil stays parented to the thumb and is only hidden.
        pencilTransform.gameObject.SetActive(false);

        anim.SetBool(deskWorkParam, false);

        SetHeadAndEyeIKActive(true);
    }

    private void SetHeadAndEyeIKActive(bool active)
    {
        // Weights are set to either 1 or 0, with no blending.
        lookAtIK.solver.headWeight = active ? 1 : 0;
        lookAtIK.solver.eyesWeight = active ? 1 : 0;
    }

    void OnDisable()
    {
        if (crossRoutine != null) StopCoroutine(crossRoutine);
        // Clearing the handle lets the next initialization start a fresh driver, and the reset
        // keeps the legs from staying crossed.
        crossRoutine = null;
        if (anim) anim.SetBool(crossParam, false);
    }


    void Update()
    {
        // Acts only while no Animator is held and no initialization is pending.
        if (anim == null && !inRoutine)
        {
            // Starts initialization while the Animator is missing, or reacquires it once initialized,
            // for example after the avatar is replaced.
            if (isInitialized)
            {
                if (target && target.avatarRoot) anim = target.avatarRoot.GetComponentInChildren<Animator>(true);
                if (anim) anim.applyRootMotion = false;
            }
            else
                StartCoroutine(InitializationRoutine(target));
        }
    }

    /// <summary>
    /// Pre-order depth-first search that returns the first match, or null when no descendant has
    /// the name.
    /// </summary>
    Transform FindChildByName(Transform parent, string childName)
    {
        foreach (Transform child in parent)
        {
            // Check if the current child is the one we're looking for
            if (child.name == childName)
            {
                return child;
            }

            // Recursively search in the children of the current child
            Transform foundChild = FindChildByName(child, childName);

            if (foundChild != null)
            {
                return foundChild;
            }
        }

        // Child not found
        return null;
    }
}
