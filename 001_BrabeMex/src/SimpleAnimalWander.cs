/*
 * Drives a networked animal from FixedUpdate, but only after Photon reports it is in a room. The
 * owner runs the idle/walk state machine, rolls for noises and starts the HandleSit coroutine.
 * While that coroutine runs, isInTransition pauses the state machine. Animator triggers go to
 * every client through telegrams, and SetAnimatorTrigger plays the meow on non-owners. The petting
 * trigger serves two purposes: hand colliders set isBeingPet, which forces Idle and raises the
 * LookAtIK head weight that LateUpdate blends; objects tagged WanderZone update isInZone for
 * steering.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using Photon.Pun;
using RootMotion.FinalIK;
using TelegramSystem;
using UnityEngine;
using BrabeMex.Misc;

/// <summary>
/// Controls an animal with a set of moods that changes their behavior. It stops and looks at someone petting it,
/// makes noise occasionally, and walks around in random directions by moving the object's rigidbody.
/// </summary>
/// <remarks>Requires the animal to go through a certain animation routine:
/// 
/// Idle -> Sitting -> Lying -> Idle2</remarks>
public class SimpleAnimalWander : MonoBehaviourPun, ILazyTelegram
{
    // States with a probability of shifting to another state
    private enum CatState
    {
        Idle,
        Walking,
        /// <summary>
        /// Set for the whole sit sequence in HandleSit, including the lying phase.
        /// </summary>
        Sitting,
        Lying
    }

    /// <summary>
    /// Probability per physics step, rolled only on the owner. 0 disables noises; with high values,
    /// TriggerMeow's isMakingNoise flag still limits noises to one per second.
    /// </summary>
    public float makeNoiseChance = 0.002f;

    [SerializeField] private float headFollowSpeed = 5f;
    [SerializeField] private float headWeightLerpSpeed = 2f;

    /// <summary>
    /// Each name must match a parameter in the assigned Animator controller. The trigger names are
    /// also sent over the network as strings.
    /// </summary>
    [Header("Animation Parameter Names")]
    [SerializeField] private string isWalkingBoolName = "isWalking";
    [SerializeField] private string idleVariantIntName = "idleVariant";
    [SerializeField] private string noiseTriggerName = "meowTrigger";
    [SerializeField] private string sitTriggerName = "sitTrigger";
    [SerializeField] private string sitEndTriggerName = "sitEndTrigger";
    [SerializeField] private string lieTriggerName = "lieTrigger";
    [SerializeField] private string lieEndTriggerName = "lieEndTrigger";
    /// <summary>
    /// x is the lowest pitch and y the highest; PlayRandomMeow picks a float between them.
    /// </summary>
    [SerializeField] private Vector2 meowPitchRange = new(0.9f, 1.1f);

    /// <summary>
    /// These names are matched with IsName on layer 0. HandleSit waits on them, so a name that
    /// never matches leaves the coroutine waiting and isInTransition true.
    /// </summary>
    [Header("Animation State Names")]
    [SerializeField] private string sitLoopAnimName = "sit_loop";
    [SerializeField] private string lieLoopAnimName = "lie_loop";
    [SerializeField] private string idleLoop1AnimName = "idle_loop_1";
    [SerializeField] private string idleLoop2AnimName = "idle_loop_2";
    [SerializeField] private string walkAnimName = "walk";

    [SerializeField] private Animator animator;
    private Rigidbody rb;
    [SerializeField] private AudioSource noiseAudioSource;

    /// <summary>
    /// Units per second. Example: 0.5 at a 0.02 s step moves 0.01 per step.
    /// </summary>
    [SerializeField] private float walkSpeed = 0.5f;
    /// <summary>
    /// Degrees per second for RotateTowards. Example: 120 at 0.02 s turns 2.4 degrees per step.
    /// </summary>
    [SerializeField] private float turnSpeed = 120f;

    /// <summary>
    /// All durations are in seconds and are picked with the float Random.Range between the min and
    /// max.
    /// </summary>
    [SerializeField] private float moveDurationMin = 2f, moveDurationMax = 5f;
    [SerializeField] private float sitDurationMin = 10f, sitDurationMax = 15f;

    [SerializeField] private float lieDurationMin = 10f, lieDurationMax = 30f;
    [SerializeField] private float idleDurationMin = 5f, idleDurationMax = 12f;

    [SerializeField] private float obstacleCheckDistance = 0.5f;

    [HeaderAttribute("Stay Within Zone")]
    [SerializeField] private bool usesStayWithinZone;
    [SerializeField, ShowIf("usesStayWithinZone")] private Transform stayWithinZoneTriggerTransform;
    /// <summary>
    /// Seeds isInZone in Awake. Otherwise isInZone stays false until the petting trigger reports a
    /// WanderZone collider, so a walking animal steers toward the zone transform.
    /// </summary>
    [SerializeField, ShowIf("usesStayWithinZone")] private bool animalStartsWithinZone;
    private bool isInZone;

    /// <summary>
    /// Every collider on the animal, inactive ones included, so that the obstacle and ground rays
    /// skip the animal's own body.
    /// </summary>
    private HashSet<Collider> selfColliders = new();
    /// <summary>
    /// Hand colliders now inside the petting trigger; petting stops only when this set becomes
    /// empty.
    /// </summary>
    private HashSet<Collider> collidersInPetTrigger = new();

    [HeaderAttribute("Petting System")]
    [SerializeField] private Transform headBone;
    [SerializeField] private AudioSource noisePlayedWhenPet;
    [SerializeField] private LookAtIK lookAtIK;
    private Transform PlayerHeadTransform
    {
        get
        {
            // A destroyed camera compares equal to null, so the main camera is looked up again.
            if (playerHeadTransform == null)
            {
                playerHeadTransform = Camera.main.transform;
            }
            return playerHeadTransform;
        }
    }

    [SerializeField] private TriggerDelegateObject pettingTrigger;
    private bool isBeingPet;
    private Coroutine petCoroutine;
    private float targetHeadWeight;

    /// <summary>
    /// Recorded only so that OnDrawGizmosSelected can draw the latest rays.
    /// </summary>
    private Vector3 lastObstacleRayOrigin, lastObstacleRayDir;
    private float lastObstacleRayLength;
    private Vector3 lastGroundRayOrigin, lastGroundRayDir;
    private float lastGroundRayLength;
    private bool isConnectedToPhoton;

    private Transform playerHeadTransform;
    [SerializeField] private AudioClip[] meowClips;
    [SerializeField] private Transform obstacleRayStartTransform, groundRayStartTransform;
    [SerializeField] private LayerMask obstacleMask;

    private CatState currentState = CatState.Idle;
    private Vector3 moveDirection;
    private float stateTimer;
    /// <summary>
    /// True while HandleSit runs; FixedUpdate then returns early so that the walk and idle logic do
    /// not fight the sit animations.
    /// </summary>
    private bool isInTransition;
    /// <summary>
    /// Stuck detection: stuckTimer counts walking time, and lastPosition is sampled once per second
    /// to compare how far the animal moved.
    /// </summary>
    private float stuckTimer;
    private Vector3 lastPosition;
    /// <summary>
    /// Holds at most four hits; RaycastNonAlloc fills no more, and the count it returns bounds the
    /// loop.
    /// </summary>
    private readonly RaycastHit[] hitBuffer = new RaycastHit[4];
    private bool isMakingNoise = false;

    private void Awake()
    {
        foreach (Collider c in GetComponentsInChildren<Collider>(true))
        {
            selfColliders.Add(c);
        }
        // Starts enabled. LateUpdate blends the head weight toward targetHeadWeight, which starts
        // at 0, and disables the IK once the weight drops below 0.01.
        lookAtIK.enabled = true;
        if (animalStartsWithinZone)
        {
            isInZone = true;
        }
    }

    private void Start()
    {
        if (!rb)
        {
            rb = GetComponent<Rigidbody>();
        }
        // The same trigger feeds both petting and zone tracking, so its collider must be able to
        // overlap both hands and WanderZone colliders.
        pettingTrigger.OnTriggerEnterEvent += CheckTriggerEnter; pettingTrigger.OnTriggerExitEvent += CheckTriggerExit;
        StartCoroutine(WaitUntilConnected());
    }

    private System.Collections.IEnumerator WaitUntilConnected()
    {
        // Checked every frame; until both conditions hold, FixedUpdate does nothing at all.
        yield return new WaitUntil(() => PhotonNetwork.IsConnectedAndReady && PhotonNetwork.InRoom);
        isConnectedToPhoton = true;
    }


    private void CheckTriggerEnter(Collider other)
    {
        // The set check ignores repeated enters of the same collider; petting starts on the first
        // hand.
        if (other.gameObject.IsTaggedAs("hand") &&
            !collidersInPetTrigger.Contains(other))
        {
            collidersInPetTrigger.Add(other);
            if (!isBeingPet)
            {
                StartPetting();
            }
        }

        if (usesStayWithinZone &&
            other.gameObject.IsTaggedAs("WanderZone"))
        {
            isInZone = true;
        }
    }

    private void CheckTriggerExit(Collider other)
    {
        if (other.gameObject.IsTaggedAs("hand") &&
            collidersInPetTrigger.Contains(other))
        {
            collidersInPetTrigger.Remove(other);
            if (collidersInPetTrigger.Count == 0 && isBeingPet)
            {
                StopPetting();
            }
        }

        if (usesStayWithinZone &&
            other.gameObject.IsTaggedAs("WanderZone"))
        {
            isInZone = false;
        }
    }
    private void FixedUpdate()
    {
        if (!isConnectedToPhoton)
        {
            return;
        }
        
        // Rolled only on the owner each physics step; other clients get the noise through the
        // networked trigger. At the default 0.002 and a 0.02 s physics step that averages one roll
        // success about every 10 seconds.
        if (photonView.IsMine && Random.value < makeNoiseChance)
        {
            StartCoroutine(TriggerMeow());
        }
        
        if (isInTransition || !photonView.IsMine)
        {
            return;
        }
        
        // This check comes after isInTransition, so petting during a sit sequence leaves HandleSit
        // running. Here the state is forced to Idle and stateTimer is left untouched.
        if (isBeingPet)
        {
            currentState = CatState.Idle;
            return;
        }
        
        // Inside FixedUpdate, Time.deltaTime returns the fixed step, so timers count in physics
        // time.
        stateTimer -= Time.deltaTime;

        switch (currentState)
        {
            case CatState.Idle:
                animator.SetBool(isWalkingBoolName, false);
                
                if (stateTimer <= 0) 
                    PickNewAction();
                      
                break;
            case CatState.Walking:
                animator.SetBool(isWalkingBoolName, true);
                MoveAndTurn();
                // After each second of walking, a move of less than 0.05 units since the last
                // sample counts as stuck and picks a new direction. Example: a position moving
                // from (0,0,0) to (0.03,0,0) triggers a new direction.
                stuckTimer += Time.deltaTime; if (stuckTimer > 1f) { if (Vector3.Distance(transform.position, lastPosition) < 0.05f) PickNewDirection(); stuckTimer = 0f; lastPosition = transform.position; }
                if (stateTimer <= 0)
                {
                    animator.SetBool(isWalkingBoolName, false);
                    currentState = CatState.Idle;
                    // The integer Random.Range excludes its upper bound, so the variant is 0 or 1.
                    animator.SetInteger(idleVariantIntName, Random.Range(0, 2));
                    stateTimer = Random.Range(idleDurationMin, idleDurationMax);
                }
                //Steer back towards zone if it exists and animal is out of zone
                if (usesStayWithinZone &&
                    !isInZone)
                {
                    Vector3 zonePos = stayWithinZoneTriggerTransform.position;
                    Vector3 catPos = transform.position;
                    Vector3 dirToZone = new(zonePos.x - catPos.x, 0f, zonePos.z - catPos.z);
                    // Needs more than about 0.1 units of horizontal distance, which avoids
                    // normalizing a near-zero vector.
                    if (dirToZone.sqrMagnitude > 0.01f)
                    {
                        moveDirection = dirToZone.normalized;
                    }
                }
                break;
        }
    }

    private void LateUpdate()
    {
        if (lookAtIK.enabled)
        {
            // Set in LateUpdate, after animation, so the IK target follows the camera every frame
            // on every client.
            lookAtIK.solver.IKPosition = PlayerHeadTransform.position;
            lookAtIK.solver.headWeight = Mathf.Lerp(lookAtIK.solver.headWeight, targetHeadWeight, Time.deltaTime * headWeightLerpSpeed);
            
            // The IK is switched off only after petting ends and the weight has faded out.
            if (!isBeingPet && lookAtIK.solver.headWeight <= 0.01f)
            {
                lookAtIK.enabled = false;
            }
        }
    }

    /// <summary>
    /// Started only on the owner. The owner plays the sound here, while other clients play it when
    /// they receive the noise trigger. isMakingNoise blocks overlapping noises for one second.
    /// </summary>
    private System.Collections.IEnumerator TriggerMeow()
    {
        if (isMakingNoise)
        {
            yield break;
        }

        isMakingNoise = true;
        SetAnimatorTriggerNetworked(noiseTriggerName);
        PlayRandomMeow();
        yield return new WaitForSeconds(1f);
        isMakingNoise = false;
    }

    // With no clips assigned nothing plays.
    private void PlayRandomMeow()
    {
        if (meowClips.Length > 0)
        {
            noiseAudioSource.clip = meowClips[Random.Range(0, meowClips.Length)];
            noiseAudioSource.pitch = Random.Range(meowPitchRange.x, meowPitchRange.y);
            noiseAudioSource.Play();
        }
    }

    private void PickNewAction()
    {
        // The integer range is 0 to 99.
        int roll = Random.Range(0, 100);

        if (currentState == CatState.Idle)
        {
            // Roll is 0 to 99: below 50 walks, 50 to 79 sits (and may lie down), and 80 and above
            // stays idle with a new variant.
            if (roll < 50)
            {
                currentState = CatState.Walking;
                stateTimer = Random.Range(moveDurationMin, moveDurationMax);
                PickNewDirection();
                lastPosition = transform.position; stuckTimer = 0f;
            }
            else if (roll < 80)
            {
                // HandleSit sets the state itself, so nothing changes here before it starts.
                StartCoroutine(HandleSit());
            }
            else
            {
                animator.SetInteger(idleVariantIntName, Random.Range(0, 2));
                stateTimer = Random.Range(idleDurationMin, idleDurationMax);
            }
        }
    }

    /// <summary>
    /// Casts from the obstacle ray start along moveDirection; any hit that is not one of the
    /// animal's own colliders counts as blocked.
    /// </summary>
    private bool IsPathBlocked()
    {
        Vector3 origin = obstacleRayStartTransform.position; // mouth position
        Ray ray = new(origin, moveDirection);

        
        // Draw in scene view
        lastObstacleRayOrigin = origin;
        lastObstacleRayDir = moveDirection;
        lastObstacleRayLength = obstacleCheckDistance;
        
        int count = Physics.RaycastNonAlloc(ray, hitBuffer, obstacleCheckDistance, obstacleMask);
        for (int i = 0; i < count; i++)
        {
            if (!selfColliders.Contains(hitBuffer[i].collider))
                return true;
        }
        return false;
    }

    private void PickNewDirection()
    {
        float angle = Random.Range(0f, 360f);
        // The cosine and sine of the same value always form a horizontal vector of length one.
        moveDirection = new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle)).normalized;
    }

    private void MoveAndTurn()
    {
        // A blocked step does not move the animal; the new direction is tested on the next step,
        // so repeated blocks keep picking new directions.
        if (IsPathBlocked())
        {
            PickNewDirection();
            return;
        }

        Quaternion targetRot = Quaternion.LookRotation(moveDirection);
        transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRot, turnSpeed * Time.deltaTime);

        // ---- downward raycast origin is the front foot ----
        Vector3 feetOrigin = groundRayStartTransform.position;
        // also draw in scene
        lastGroundRayOrigin = feetOrigin;
        lastGroundRayDir    = Vector3.down;
        lastGroundRayLength = 1f;
        
        // Movement follows moveDirection, not the current facing, so the animal moves while it is
        // still turning.
        Vector3 target = rb.position + moveDirection * walkSpeed * Time.deltaTime;

        // ground‑snap to what it’s standing on
        float standY = rb.position.y;                     // fallback
        // Raycast returns only the nearest hit, so hitting the animal's own collider falls back to
        // the current height.
        if (Physics.Raycast(feetOrigin, Vector3.down, out RaycastHit hit, lastGroundRayLength, obstacleMask)
            && !selfColliders.Contains(hit.collider))
        {
            standY = hit.point.y;
        }
        
        float maxSnap = 0.25f;           // metres you are willing to rise or fall
        // Example: at y 1.0 with ground found at 0.5, the clamp gives 0.75, so the height changes
        // by at most 0.25 per step.
        standY = Mathf.Clamp(standY, rb.position.y - maxSnap, rb.position.y + maxSnap);

        var snappedTarget = new Vector3(target.x, standY, target.z);
        rb.MovePosition(snappedTarget);
    }

    private System.Collections.IEnumerator HandleSit()
    {
        isInTransition = true;
        currentState = CatState.Sitting;
        SetAnimatorTriggerNetworked(sitTriggerName);

        // Wait until we've fully entered the sit_loop state
        yield return new WaitUntil(() =>
        {
            var anim = animator.GetCurrentAnimatorStateInfo(0);
            return animator.GetNextAnimatorStateInfo(0).IsName(sitLoopAnimName) ||
                   anim.IsName(sitLoopAnimName);
        });
        yield return new WaitUntil(() => IsInState(sitLoopAnimName));

        // Sit alone in sit_loop
        yield return new WaitForSeconds(Random.Range(sitDurationMin, sitDurationMax));

        // Lies down 90% of the time; otherwise the animal stands up straight from sitting.
        if (Random.value < 0.9f)
        {
            SetAnimatorTriggerNetworked(lieTriggerName);
            yield return new WaitUntil(() => IsInState(lieLoopAnimName));

            // Lie down alone for random time
            yield return new WaitForSeconds(Random.Range(lieDurationMin, lieDurationMax));

            // The idle variant is set before the end trigger, so the exit transition can use the
            // new value.
            animator.SetInteger(idleVariantIntName, Random.Range(0, 2));
            SetAnimatorTriggerNetworked(lieEndTriggerName);

            // Wait for transition into idle_loop_1/2
            yield return new WaitUntil(() => InIdleState());
        }
        else
        {
            animator.SetInteger(idleVariantIntName, Random.Range(0, 2));
            SetAnimatorTriggerNetworked(sitEndTriggerName);

            // Wait for transition into idle_loop_1/2
            yield return new WaitUntil(() => InIdleState());
        }

        // Now resume idle state behavior
        currentState = CatState.Idle;
        // Returns to Idle with a fresh timer, then clears isInTransition so FixedUpdate resumes.
        stateTimer = Random.Range(idleDurationMin, idleDurationMax);
        isInTransition = false;
    }

    private bool IsInState(string stateName)
    {
        return animator.GetCurrentAnimatorStateInfo(0).IsName(stateName);
    }
    
    private bool InIdleState()
    {
        var anim = animator.GetCurrentAnimatorStateInfo(0);
        return anim.IsName(idleLoop1AnimName) || anim.IsName(idleLoop2AnimName);
    }

    void SetAnimatorTriggerNetworked(string triggerName)
    {
        // RpcTarget.All includes the sender, so the owner's own animator also gets the trigger
        // through this path.
        photonView.SendTelegram(nameof(SetAnimatorTrigger), RpcTarget.All, triggerName);
    }

    void SetAnimatorTrigger(string triggerName)
    {
        animator.SetTrigger(triggerName);
        // Only non-owners play the meow here, because the owner has already played it in
        // TriggerMeow.
        if (triggerName == noiseTriggerName && !photonView.IsMine) PlayRandomMeow();
    }
    
    /// <summary>
    /// Handles petting state when petted
    /// </summary>
    [Button]
    public void StartPetting()
    {
        if (isBeingPet) return;

        isBeingPet = true;
        lookAtIK.enabled = true;
        targetHeadWeight = 1f;
        // Restarts the petting coroutine so that only one copy of it runs.
        if (petCoroutine != null) StopCoroutine(petCoroutine);
        petCoroutine = StartCoroutine(HandlePetting());
    }

    public void StopPetting()
    {
        isBeingPet = false;
        targetHeadWeight = 0f;
        // Stopping the coroutine skips its trailing Stop call, so the pet sound is stopped here
        // instead. HandleSit is not stopped.
        if (petCoroutine != null) StopCoroutine(petCoroutine);
        noisePlayedWhenPet.Stop();
    }

    /// <summary>
    /// Stops the walk animation and velocity once, starts the pet sound, and then checks every
    /// frame: if the animator is still in the walk state, it sets a new idle variant.
    /// </summary>
    private System.Collections.IEnumerator HandlePetting()
    {
        animator.SetBool(isWalkingBoolName, false);

        rb.linearVelocity = Vector3.zero;
        if (noisePlayedWhenPet.isPlaying == false)
        {
            noisePlayedWhenPet.Play();
        }
        while (isBeingPet)
        {
            if (animator.GetCurrentAnimatorStateInfo(0).IsName(walkAnimName))
            {
                animator.SetInteger(idleVariantIntName, Random.Range(0, 2));
            }
            yield return null;
        }
        noisePlayedWhenPet.Stop();
    }
    
    
    
    private void FollowPlayerHead()
    {
        Quaternion targetRot = Quaternion.LookRotation(PlayerHeadTransform.position - headBone.position, Vector3.up);
        headBone.rotation = Quaternion.Slerp(headBone.rotation, targetRot, headFollowSpeed * Time.deltaTime);
    }
    
    /// <summary>
    /// Draws the rays last recorded by IsPathBlocked and MoveAndTurn; they stay at the origin until
    /// the animal has walked.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawRay(lastObstacleRayOrigin, lastObstacleRayDir.normalized * lastObstacleRayLength);

        Gizmos.color = Color.cyan;
        Gizmos.DrawRay(lastGroundRayOrigin, lastGroundRayDir.normalized * lastGroundRayLength);
        Gizmos.DrawSphere(lastObstacleRayOrigin, 0.02f);
        Gizmos.DrawSphere(lastGroundRayOrigin, 0.02f);
        Gizmos.DrawSphere(lastGroundRayOrigin + lastGroundRayDir.normalized * lastGroundRayLength, 0.02f);
    }

    public void LazyRegister()
    {
        // Registers SetAnimatorTrigger by name so the telegrams from SetAnimatorTriggerNetworked
        // reach it on each client.
        Telegram.Register(nameof(SetAnimatorTrigger), photonView, SetAnimatorTrigger);
    }
}
