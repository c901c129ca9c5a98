/*
 * Drives an animal's attention and its leash-following. A body entering the vicinity is registered
 * only if its UseReferenceTag matches a configured object-of-interest type. Each registered body
 * gets a coroutine that raycasts from visionStart several times a second to decide whether the
 * body is seen, firing that type's onEnter and onExit events as the state changes. Every frame,
 * PickInterest scores the seen bodies and passes the winner to AnimalMovement, but only when the
 * winner changes. Separately, leash placement and hand holding feed CheckIfShouldFollow, which
 * switches the animal between following and sitting still.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autohand;
using UnityEngine;
using UnityEngine.Events;
using BrabeMex.CYSAVO.VetTech;

public class Animal : MonoBehaviour
{
    public AnimalInfo info; 
    public AnimalPersonality personality;

    // Loosely couples hand events to animal events.
    public AnimalEvents events = new AnimalEvents();

    /// <summary>
    /// Any inspector value is replaced in Awake by the first AnimalMovement found on this object or
    /// its children.
    /// </summary>
    public AnimalMovement movement;

    /// <summary>
    /// Filled in Awake from this object's child colliders and exposed through GetColliders.
    /// </summary>
    private List<Collider> colliders = new List<Collider>();

    [SerializeField] DalmebexPlacePoint leashPlace, muzzlePlace;

    [SerializeField] TriggerHandler handNearFace;

    /// <summary>
    /// The animal follows only if both are true at the moment CheckIfShouldFollow runs.
    /// </summary>
    public bool leashed, leashHeld;

    // Gets the grabbable body that currently has Animal's focus.
    private Rigidbody currentBodyOfInterest;

    /// <summary>
    /// Holds one entry per body currently in the vicinity, with its vision coroutine and its seen
    /// and in-face state. An entry is added on enter and removed on exit.
    /// </summary>
    public Dictionary<Rigidbody, RoutineData> interestingObjects = new Dictionary<Rigidbody, RoutineData>();
    
    /// <summary>
    /// Configured in the inspector; Awake builds objectsMap from it.
    /// </summary>
    public List<ObjectOfInterestType> objectsOfInterest = new List<ObjectOfInterestType>();
    /// <summary>
    /// Lookup used by every vicinity, seen-state and scoring path; a body whose tag is not a key
    /// here is ignored.
    /// </summary>
    public Dictionary<ReferenceTag, ObjectOfInterestType> objectsMap = new Dictionary<ReferenceTag, ObjectOfInterestType>();

    private Autohand.Grabbable grab;
    private Rigidbody body;

    public Rigidbody GetRigidbody {
        get { return body; }
    }

    public Grabbable GetGrabbable {
        get { return grab; }
    }

    public List<Collider> GetColliders {
        get { return colliders; }
    }

    private void Awake() {
        colliders = GetComponentsInChildren<Collider>().ToList();
        // Creates fast access mapping for object of interest.
        
        foreach (ObjectOfInterestType objectOfInterest in objectsOfInterest) {
            // Dictionary.Add throws ArgumentException on a duplicate refTag, so each configured
            // type needs a distinct tag.
            objectsMap.Add(objectOfInterest.refTag, objectOfInterest);
        }

        movement = GetComponentInChildren<AnimalMovement>();

        // Place-point callbacks are forwarded into the animal's own events, so the leash logic
        // below reacts to a single event source.
        leashPlace.onPlace.AddListener(() => {
            events.onLeashPlace?.Invoke();
        });

        leashPlace.onRemove.AddListener(() => {
            events.onLeashRemove?.Invoke();
        });

        // Delegates run in subscription order, so leashed is updated before CheckIfShouldFollow
        // reads it. The same holds for the remove pair below.
        events.onLeashPlace += () => {
            leashed = true;
        };
        events.onLeashPlace += () => {
            CheckIfShouldFollow();
        };

        events.onLeashRemove += () => {
            leashed = false;
        };
        events.onLeashRemove += () => {
            CheckIfShouldFollow();
        };

        // CheckIfShouldFollow's sitting branch relies on both grab and body.
        grab = GetComponent<Autohand.Grabbable>();
        body = GetComponent<Rigidbody>();
    }

    /// <summary>
    /// Per-type settings shared by every body that carries the same refTag, so its events fire for
    /// any body of that type.
    /// </summary>
    [Serializable]
    public class ObjectOfInterestType {
        // Inclination towards object of interest.
        public float baseInterestScore = 0.5f;
        // How much more interesting is object when in motion?
        [Tooltip("How interesting is object when in motion?")]
        public float motionBonusScore;
        // How long to stay seen when look away.
        public float timeOfInterestWhenOutOfSight = 1f;
        public Transform followOffset;
        public ReferenceTag refTag;
        public Events events;

        [Serializable]
        public class Events {
            public UnityEvent onEnter;
            public UnityEvent onExit;
            public UnityEvent onStay;
        }
    }

    /// <summary>
    /// Per-body tracking state stored in interestingObjects. The routine is kept so the vision
    /// coroutine can be stopped on exit.
    /// </summary>
    public class RoutineData {
        public ObjectOfInterestType objectOfInterestType;
        public bool isSeen;
        public bool isInFace;
        public RoutineData(Coroutine _routine, ObjectOfInterestType _objectOfInterestType) {
            routine = _routine;
            objectOfInterestType = _objectOfInterestType;
        }
        public Coroutine routine;
        /// <summary>
        /// Accumulates while the body is marked seen but not visible, and is reset to 0 when the
        /// body is visible again while still marked seen.
        /// </summary>
        public float currentTimeOfInterestWhenOutOfSight = 0;
    }

    [SerializeField] Transform visionStart;

    /// <summary>
    /// Scratch value holding PickInterest's running best score.
    /// </summary>
    float max;
    /// <summary>
    /// Holds the previous frame's pick, so movement is only redirected when the choice changes.
    /// </summary>
    Rigidbody lastBodyOfInterest;

    public void InterestingItemEnterVicinity(Rigidbody body) {
        
        // Bodies without a UseReferenceTag, or with a tag that is not in objectsMap, are ignored.
        if (!body.TryGetComponent<UseReferenceTag>(out UseReferenceTag _tag)) {
            return;
        }

        if (!objectsMap.ContainsKey(_tag.refTag)) {
            return;
        }

        // Check if body has already been added.
        if (interestingObjects.ContainsKey(body)) {
            return;
        }

        // StartCoroutine runs the routine up to its first yield at once. The routine yields before
        // it reads interestingObjects[body], so the Add on the next line is already in place by
        // then.
        Coroutine routine = StartCoroutine(InVicinityRoutine(body, _tag.refTag));
        interestingObjects.Add(body, new RoutineData(routine, objectsMap[_tag.refTag]));
    }

    /// <summary>
    /// Seen-state machine with hysteresis. An unseen body becomes seen on its first visible tick
    /// and fires onEnter. A seen body becomes unseen only after its out-of-sight timer reaches
    /// timeOfInterestWhenOutOfSight, and then fires onExit.
    /// </summary>
    void SetSeen(RoutineData data, bool val, ReferenceTag _tag, Rigidbody body) {
        if (data.isSeen) {
                
            if (!val) {
                // Each missed tick adds the frame delta plus the 0.2/3 s poll interval. Example:
                // at 60 fps that is about 0.0167 + 0.0667 = 0.083 s per tick, so a 1 s threshold
                // is reached after roughly 12 consecutive missed ticks.
                data.currentTimeOfInterestWhenOutOfSight += Time.deltaTime + (0.2f / 3);
                
                if (data.currentTimeOfInterestWhenOutOfSight >= objectsMap[_tag].timeOfInterestWhenOutOfSight) {
                    objectsMap[_tag].events.onExit?.Invoke();
                    data.isSeen = false;
                    OnAnyUnseen();
                }
            } else {
                data.currentTimeOfInterestWhenOutOfSight = 0;
            }
        } else {
            if (val) {
                objectsMap[_tag].events.onEnter?.Invoke();
                data.isSeen = true;
                OnAnySeen();
            }
        }
    }

    /// <summary>
    /// Polls line of sight every 0.2/3 s, about 15 times a second, until
    /// InterestingItemExitVicinity stops it.
    /// </summary>
    IEnumerator InVicinityRoutine(Rigidbody body, ReferenceTag _tag) {
        while (true) {
            yield return new WaitForSeconds(0.2f / 3);
            Ray ray = new Ray()
            {
                direction = body.position - visionStart.position,
                origin = visionStart.position
            };
            float distance = Vector3.Distance(body.position, visionStart.position);
            RaycastHit _hit;
            // The ray ends at the body's position, tests every layer and ignores trigger
            // colliders.
            RaycastHit[] hits = Physics.RaycastAll(ray, distance, ~0, QueryTriggerInteraction.Ignore);

            if (hits.Length > 0) {
                // Hits are ordered by the distance to each hit object's transform position, not to
                // the hit point, so the walk below runs from near to far by object origin.
                hits = hits.OrderBy((hit) => {
                    return Vector3.Distance(visionStart.position, hit.transform.position);
                }).ToArray();

                // The walk goes outward: reaching the target marks it seen, a SeeThrough-tagged
                // obstacle is skipped, and any other obstacle marks it unseen. If every hit is
                // SeeThrough and none is the target, no SetSeen call is made that tick, so the
                // state is left unchanged.
                for (int i = 0; i < hits.Length;i++) {
                    _hit = hits[i];
                    
                    // Part of a rigidbody.
                    if (_hit.collider.attachedRigidbody != null) {
                        if (_hit.collider.attachedRigidbody == body) {
                            SetSeen(interestingObjects[body], true, _tag, body);
                            break;
                        }
                        
                        // If tick set to pass through, do not count, go next.
                        if (_hit.collider.attachedRigidbody.CompareTag("SeeThrough")) {
                            continue;
                        }

                        SetSeen(interestingObjects[body], false, _tag, body);
                        break;
                    } else {
                        // If tick set to pass through, do not count, go next.
                        if (!_hit.collider.CompareTag("SeeThrough")) {
                            SetSeen(interestingObjects[body], false, _tag, body);
                            break;
                        }
                    }
                }
            } else {
                // Nothing was hit between the vision origin and the body's position, which counts
                // as not visible.
                SetSeen(interestingObjects[body], false, _tag, body);
            }
        }
    }
    
    /// <summary>
    /// Expects a body registered by InterestingItemEnterVicinity. For a tagged body that was never
    /// added, the dictionary indexer below throws KeyNotFoundException.
    /// </summary>
    public void InterestingItemExitVicinity(Rigidbody body) {
        if (!body.TryGetComponent<UseReferenceTag>(out UseReferenceTag _tag)) {
            return;
        }
        if (!objectsMap.ContainsKey(_tag.refTag)) {
            return;
        }

        // onExit fires only for a body that is currently seen, which keeps enter and exit events
        // paired.
        if (interestingObjects[body].isSeen) {
            objectsMap[_tag.refTag].events.onExit?.Invoke();
        }

        // The coroutine is stopped before the entry is removed, so it never indexes a missing
        // entry.
        StopCoroutine(interestingObjects[body].routine);
        interestingObjects.Remove(body);
    }

    public void OnAnySeen() {
        foreach (KeyValuePair<Rigidbody, RoutineData> pair in interestingObjects.Where(x => x.Value.isSeen == true)) {
        }
    }

    public void OnAnyUnseen() {
        foreach (KeyValuePair<Rigidbody, RoutineData> pair in interestingObjects.Where(x => x.Value.isSeen == false)) {
        }
    }

    /// <summary>
    /// Only tracked bodies are flagged; isInFace adds 10 to the score in ScoreInterest.
    /// </summary>
    public void HandEnterNearFace(Rigidbody body) {
        if (!interestingObjects.ContainsKey(body)) {
            return;
        }

        interestingObjects[body].isInFace = true;
    }

    public void HandExitNearFace(Rigidbody body) {
        if (!interestingObjects.ContainsKey(body)) {
            return;
        }
        interestingObjects[body].isInFace = false;
    }

    void Update() {
        PickInterest();
    }

    /// <summary>
    /// Picks the seen body with the highest ScoreInterest. Unseen bodies never qualify, and when
    /// none is seen the pick is null. On a tie the earlier body in enumeration order is kept,
    /// because the comparison is strict.
    /// </summary>
    public void PickInterest() {
        currentBodyOfInterest = null;

        // Only if there's an object to follow/look at.
        if (interestingObjects.Count > 0) {
            max = -Mathf.Infinity;
            float moreMaxThanLast = max;
            foreach (KeyValuePair<Rigidbody, RoutineData> bodyDataPair in interestingObjects) {
                if (bodyDataPair.Value.isSeen) {
                    max = Mathf.Max(max, ScoreInterest(bodyDataPair));
                    // Example: with scores -2.5, 8.5 and -1 in that order, -2.5 beats -Infinity
                    // and is picked, 8.5 replaces it, and -1 leaves max at 8.5, so the second body
                    // wins.
                    if (max > moreMaxThanLast) {
                        currentBodyOfInterest = bodyDataPair.Key;
                    }
                    moreMaxThanLast = max;
                }
            }
        }

        // Movement is only told about a change. A null pick stops it, the player's body redirects
        // it to the head camera, and any other body redirects it to that body's own transform.
        if (currentBodyOfInterest != lastBodyOfInterest) {
            if (currentBodyOfInterest == null) {
                movement.SetNoDestination();
            } else if (currentBodyOfInterest == AutoHandPlayer.Instance.body) {
                movement.SetDestination(AutoHandPlayer.Instance.headCamera.transform);
            } else {
                movement.SetDestination(currentBodyOfInterest.transform);
            }
        }
        lastBodyOfInterest = currentBodyOfInterest;
    }

    /// <summary>
    /// The score is baseInterestScore, plus 10 while the body is in the animal's face, minus its
    /// distance to visionStart. Example: base 0.5, in face and 2 m away gives 0.5 + 10 - 2 = 8.5;
    /// the same body out of face scores -1.5.
    /// </summary>
    float ScoreInterest(KeyValuePair<Rigidbody, RoutineData> bodyDataPair) {
        float holder = bodyDataPair.Value.objectOfInterestType.baseInterestScore;
        
        // Has the thing been in the animal's face now?
        if (bodyDataPair.Value.isInFace) {
            holder += 10;
        }
        
        // The closer the object, the more interesting it is.
        holder -= Vector3.Distance(bodyDataPair.Key.transform.position, visionStart.position);

        return holder;
    }

    // Leash
    public void HoldLeash(bool held) {
        leashHeld = held;
        CheckIfShouldFollow();
    }

    /// <summary>
    /// Following needs both leashed and leashHeld. Otherwise the animal is made to sit, its
    /// animator speed and NavMeshAgent speed are set to 0, grabbing is disabled, and its rigidbody
    /// is made kinematic.
    /// </summary>
    public void CheckIfShouldFollow() {

        if (leashed && leashHeld) {
            Debug.Log("Start following");
            movement.SetSitting(false);
            movement.SetMoving(true);
            movement.LookAtPlayer();
            movement.SetFollowing(true);
        } else {
            Debug.Log("Stop following");
            movement.SetFollowing(false);
            movement.SetMoving(false);
            movement.SetSitting(true);
            
            Animator animator = GetComponent<Animator>();

            animator.SetFloat("speed", 0);
            animator.SetTrigger("sitting");
            
            GetComponent<UnityEngine.AI.NavMeshAgent>().speed = 0;
            grab.enabled = false;
            body.isKinematic = true;
        }
    }
}
