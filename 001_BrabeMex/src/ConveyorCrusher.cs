/*
 * Crushes unsolved robots that reach the conveyor's end, then spawns debris and a crushed cube. It
 * watches a trigger for rigidbodies tagged "Crushable" and counts each object's overlapping
 * colliders by id, so only the first collider to enter acts. Solved robots are recorded and left
 * alone. Unsolved ones start a crush coroutine, which freezes the robot, eases the head down,
 * plays the impact effects, spawns debris and returns the robot to its pool. The robot's hover
 * screen goes to the display corral, a crushed cube spawns partway through the retraction, and the
 * head eases back up. Debris and cube colliders are cached in shared lists and set to ignore each
 * other, and _busy blocks new crushes until the head is back at rest.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using BrabeMex.Misc;
using NaughtyAttributes;

/// <summary>
/// When an unsolved robot enters the trigger, slams a head down, crushes the robot, spawns debris,
/// then raises the head back up.
/// </summary>
public class ConveyorCrusher : MonoBehaviour
{
    /// <summary>
    /// Awake subscribes to this trigger's enter and exit events, which drive the per-object
    /// counting below.
    /// </summary>
    [SerializeField] private TriggerDelegateObject crusherTrigger;
    // Reference to display controller
    [SerializeField] private DisplayCorral displayCorral;

    /// <summary>
    /// Seconds that debris and cube colliders ignore each other; at zero no re-enable coroutine is
    /// started, so those pairs stay ignored.
    /// </summary>
    [Header("Collision Filtering")]
    [SerializeField, Min(0f)]
    private float ignoreDebrisCubeSeconds = 3f;

    // Cached colliders so we can disable/enable debris collisions
    private readonly List<Collider> _activeCubeColliders = new List<Collider>();
    /// <summary>
    /// Overwritten by every SpawnDebris call; the re-enable coroutines get copies of both lists, so
    /// a later overwrite does not change which pairs they restore.
    /// </summary>
    private readonly List<Collider> _activeDebrisColliders = new List<Collider>();

    [Header("Robot Filtering")]
    [Tooltip("Only objects with this tag will be crushed. Leave empty to accept anything with a Rigidbody.")]
    [SerializeField] private string robotTag = "Robot";

    [Header("References")]
    [Tooltip("The moving press/head that travels down/up.")]
    [SerializeField] private Transform crusherHead;

    [Header("Crushed Cube")]
    [SerializeField] private Transform crushedCubeSpawnPoint;
    [Tooltip("Where the robot should be positioned before the press comes down (usually centered under the head).")]
    [SerializeField] private Transform crushCenter;

    /// <summary>
    /// With the defaults a crush keeps _busy set for about waitTime + downTime + holdTime + upTime
    /// = 1.5 + 0.2 + 0.15 + 0.25 = 2.1 seconds.
    /// </summary>
    [Header("Crusher Motion")]
    [SerializeField] private float downDistance = 0.6f;
    [SerializeField] private float downTime = 0.2f;
    [SerializeField] private float holdTime = 0.15f;
    [SerializeField] private float waitTime = 1.5f;
    [SerializeField] private float upTime = 0.25f;
    /// <summary>
    /// Maps normalized move time to the lerp factor; MoveHeadLocal uses LerpUnclamped, so curve
    /// values outside 0..1 make the head overshoot.
    /// </summary>
    [SerializeField] private AnimationCurve ease = AnimationCurve.EaseInOut(0, 0, 1, 1);

    [Header("Debris")]
    [Tooltip("Prefab that spawns when the robot is crushed. Ideally this is a parent with multiple child chunks each having a Rigidbody.")]
    [SerializeField] private GameObject debrisPrefab;
    /// <summary>
    /// Instantiated at crushedCubeSpawnPoint by a delayed call that fires during the retraction.
    /// </summary>
    [SerializeField] private GameObject crushedCubePrefab;
    [Tooltip("Impulse strength applied to each debris rigidbody on spawn.")]
    [SerializeField] private float debrisImpulse = 3.5f;
    [Tooltip("Adds a little upward kick so chunks don't just skid.")]
    [SerializeField] private float debrisUpImpulse = 1.0f;
    [Tooltip("Randomness for impulse direction.")]
    [SerializeField] private float debrisRandomSpread = 0.6f;

    [Header("Debris Lifetime")]
    [SerializeField] private float debrisLifetime = 3f;
    [SerializeField] private float shrinkDuration = 0.9f;
    /// <summary>
    /// Maps shrink progress to a scale factor; the default runs from 1 down to 0.
    /// </summary>
    [SerializeField] private AnimationCurve shrinkCurve = AnimationCurve.EaseInOut(0, 1, 1, 0);

    [Header("Impact FX (Optional)")]
    [SerializeField] private ParticleSystem impactParticles;
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip impactClip;
    [SerializeField] private AudioClip hydraulicClip;

    /// <summary>
    /// Captured once in Awake; the down move and the retraction both measure from this rest
    /// position.
    /// </summary>
    private Vector3 _headStartLocalPos;
    /// <summary>
    /// True from the start of CrushSequence until the head has fully retracted.
    /// </summary>
    private bool _busy;

    /// <summary>
    /// Per object id, the number of that object's colliders currently inside the trigger.
    /// </summary>
    private readonly Dictionary<int, int> insideCounts = new Dictionary<int, int>();
    /// <summary>
    /// Ids whose robot was already solved on entry; entries are removed when the object fully exits
    /// or is crushed.
    /// </summary>
    private readonly HashSet<int> solvedAllowed = new HashSet<int>();

    
    private void Awake()
    {
        // The rest position is stored before any trigger event can start a move.
        _headStartLocalPos = crusherHead.localPosition;
        crusherTrigger.OnTriggerEnterEvent += OnCrusherTriggerEnter;
        crusherTrigger.OnTriggerExitEvent += OnCrusherTriggerExit;
    }

    private void OnCrusherTriggerEnter(Collider other)
    {
        // While a crush runs, enter events return here before counting, so those objects get no
        // entry in insideCounts.
        if (_busy) return;

        // attachedRigidbody groups all child colliders of one body under a single id.
        Rigidbody targetRb = other ? other.attachedRigidbody : null;
        if (!targetRb) return;

        if (!targetRb.gameObject.IsTaggedAs("Crushable")) return;

        int id = GetStableObjectId(targetRb.gameObject);
        insideCounts.TryGetValue(id, out int c);
        c++;
        insideCounts[id] = c;
        // A robot with three colliders raises the count to 1, 2 and 3, and only the enter that
        // produced 1 continues.
        if (c != 1) return;

        // Crushable objects without an AlgebraRobot are counted but never crushed.
        if (!targetRb.TryGetComponent(out AlgebraRobot robot))
            return;

        if (robot.IsSolved)
        {
            solvedAllowed.Add(id);
            return;
        }

        // The id is passed along so the sequence can clear this object's cache entries once it is
        // crushed.
        StartCoroutine(CrushSequence(robot.transform, targetRb, id));
    }

    private void OnCrusherTriggerExit(Collider other)
    {
        Rigidbody targetRb = other ? other.attachedRigidbody : null;
        if (!targetRb) return;

        if (!targetRb.gameObject.IsTaggedAs("Crushable")) return;

        int id = GetStableObjectId(targetRb.gameObject);
        // Objects with no count, such as ones that entered during a crush, are ignored on exit.
        if (!insideCounts.TryGetValue(id, out int c)) return;

        c--;
        // A count of 2 is stored as 1 on the first exit, and the next exit reaches 0 and removes
        // the object from both caches.
        if (c <= 0)
        {
            // Don't mark robots as solved when exiting the trigger.
            // If the player solved them after entering, they stay eligible
            // to be crushed when they return to the crusher.
            ClearRobotCaches(id);
        }
        else
        {
            insideCounts[id] = c;
        }
    }

    
    /// <summary>
    /// Uses the PhotonView ViewID when one is present and nonzero, so the id is the same on every
    /// client; otherwise it falls back to the local instance id.
    /// </summary>
    private int GetStableObjectId(GameObject go)
    {
        // In multiplayer, use PhotonView.ViewID when available.
        PhotonView pv = go.GetComponent<PhotonView>();
        if (pv != null && pv.ViewID != 0) return pv.ViewID;
        return go.GetInstanceID();
    }

    private void ClearRobotCaches(int id)
    {
        insideCounts.Remove(id);
        solvedAllowed.Remove(id);
    }

    /// <summary>
    /// Replaces the cached cube colliders with those of the given cube, inactive children included;
    /// a null cube leaves the list empty.
    /// </summary>
    private void CacheCubeColliders(GameObject cube)
    {
        _activeCubeColliders.Clear();
        if (!cube) return;

        // includeInactive=true just in case parts are disabled temporarily
        cube.GetComponentsInChildren(true, _activeCubeColliders);
    }

    /// <summary>
    /// Sets every debris collider to ignore every cached cube collider, then schedules the pairs to
    /// collide again if ignoreDebrisCubeSeconds is positive.
    /// </summary>
    private void IgnoreDebrisVsActiveCube(GameObject debrisRoot)
    {
        if (!debrisRoot) return;
        if (_activeCubeColliders.Count == 0) return;

        Collider[] debrisCols = debrisRoot.GetComponentsInChildren<Collider>(true);
        if (debrisCols == null || debrisCols.Length == 0) return;

        for (int i = 0; i < debrisCols.Length; i++)
        {
            Collider dc = debrisCols[i];
            if (!dc) continue;

            for (int j = 0; j < _activeCubeColliders.Count; j++)
            {
                Collider cc = _activeCubeColliders[j];
                if (!cc) continue;

                Physics.IgnoreCollision(dc, cc, true);
            }
        }

        if (ignoreDebrisCubeSeconds > 0f)
            StartCoroutine(ReenableDebrisVsCubeAfter(debrisCols, ignoreDebrisCubeSeconds));
    }

    /// <summary>
    /// Waits, then restores collisions between the given debris colliders and the current contents
    /// of _activeCubeColliders, skipping destroyed ones.
    /// </summary>
    private IEnumerator ReenableDebrisVsCubeAfter(Collider[] debrisCols, float seconds)
    {
        yield return new WaitForSeconds(seconds);

        // Re-enable if either still exists
        for (int i = 0; i < debrisCols.Length; i++)
        {
            Collider dc = debrisCols[i];
            if (!dc) continue;

            for (int j = 0; j < _activeCubeColliders.Count; j++)
            {
                Collider cc = _activeCubeColliders[j];
                if (!cc) continue;

                Physics.IgnoreCollision(dc, cc, false);
            }
        }
    }

    /// <summary>
    /// Replaces the cached debris colliders with all colliders under the debris root, inactive
    /// children included.
    /// </summary>
    private void CacheDebrisColliders(GameObject debrisRoot)
    {
        _activeDebrisColliders.Clear();
        if (!debrisRoot) return;
        debrisRoot.GetComponentsInChildren(true, _activeDebrisColliders);
    }

    /// <summary>
    /// Applies the ignore flag to every debris and cube collider pair, n times m calls in all; null
    /// lists do nothing and destroyed colliders are skipped.
    /// </summary>
    private void IgnoreDebrisVsCubeColliders(List<Collider> debrisCols, List<Collider> cubeCols, bool ignore)
    {
        if (debrisCols == null || cubeCols == null) return;

        for (int i = 0; i < debrisCols.Count; i++)
        {
            Collider dc = debrisCols[i];
            if (!dc) continue;

            for (int j = 0; j < cubeCols.Count; j++)
            {
                Collider cc = cubeCols[j];
                if (!cc) continue;

                Physics.IgnoreCollision(dc, cc, ignore);
            }
        }
    }

    /// <summary>
    /// Callers pass copies of the lists, so colliders cached after this call are not affected when
    /// it runs.
    /// </summary>
    private IEnumerator ReenableDebrisVsCubeAfter(List<Collider> debrisCols, List<Collider> cubeCols, float seconds)
    {
        yield return new WaitForSeconds(seconds);
        IgnoreDebrisVsCubeColliders(debrisCols, cubeCols, false);
    }

    // Optional editor test button
    [Button]
    public void Test()
    {
        // With a null robot and id 0, hasRobot and robotRoot checks fail, so only the head motion,
        // effects, debris and cube run.
        StartCoroutine(CrushSequence(null, null, 0));
    }

    private IEnumerator CrushSequence(Transform robotRoot, Rigidbody robotRb, int robotId)
    {
        // Set before the first yield so any trigger enter during the sequence is dropped.
        _busy = true;

        bool hasRobot = robotRb != null;

        if (hasRobot)
        {
            // Velocities are zeroed before the body turns kinematic so the robot stays put under
            // the head.
            robotRb.linearVelocity = Vector3.zero;
            robotRb.angularVelocity = Vector3.zero;
            robotRb.isKinematic = true;
        }
        // Plays the source's own assigned clip at the start of the wait before the press comes
        // down.
        if (audioSource != null)
            audioSource.Play();

        // Pre-crush pause, then the head eases downDistance below its rest position over downTime.
        yield return new WaitForSeconds(waitTime);
        // Move to contact point
        yield return MoveHeadLocal(_headStartLocalPos,
                                  _headStartLocalPos + Vector3.down * downDistance,
                                  downTime);

        // Impact
        if (impactParticles != null)
            impactParticles.Play(true);

        // PlayOneShot lets the impact clip overlap the clip already playing on the same source.
        if (audioSource != null && impactClip != null)
            audioSource.PlayOneShot(impactClip);

        // Spawn debris at the crusher head pose
        SpawnDebris(crusherHead.position, crusherHead.rotation);


        // Debris spawns at the head's pose just before this block removes the robot.
        if (robotRoot != null)
        {
            // The robot's entries are cleared here because it is removed from the scene below.
            ClearRobotCaches(robotId);
            var robot = robotRoot.GetComponent<AlgebraRobot>();
            if (robot)
            {
                // The robot goes back to its pool, its problem display is set disconnected, and
                // any hover screen is parked in the corral.
                robot.ReturnToObjectPool();
                robot.problemDisplay.SetDisconnected();
                // Put display back into corral
                if (robot.hoverScreen)
                {
                    displayCorral.SetDisplayIntoSlot(robot.hoverScreen);
                }
            }
        }


        // Holds the head at the bottom before retracting.
        yield return new WaitForSeconds(holdTime);

        // The callback runs outside this coroutine, upTime / 3 after the hold (about 0.083 s with
        // upTime 0.25), so the cube appears while the head is rising.
        LeanTween.delayedCall(upTime / 3f, () =>
        {
            GameObject cube = Instantiate(crushedCubePrefab, crushedCubeSpawnPoint.position, crushedCubeSpawnPoint.rotation);

            // Cache cube + ignore debris collisions against the active cube
            CacheCubeColliders(cube);

            // Pairs the new cube with the debris colliders cached by the most recent SpawnDebris
            // call.
            IgnoreDebrisVsCubeColliders(_activeDebrisColliders, _activeCubeColliders, true);

            // Copies are handed over so the next crush, which overwrites both lists, does not
            // change this restore.
            if (ignoreDebrisCubeSeconds > 0f)
                StartCoroutine(ReenableDebrisVsCubeAfter(
                    new List<Collider>(_activeDebrisColliders),
                    new List<Collider>(_activeCubeColliders),
                    ignoreDebrisCubeSeconds));
        });


        // Retract
        yield return MoveHeadLocal(crusherHead.localPosition, _headStartLocalPos, upTime);

        // Cleared only after the retraction completes, so a new crush cannot start while the head
        // is still moving.
        _busy = false;
    }

    /// <summary>
    /// Spawns the debris prefab, keeps its colliders clear of the crushed cube for a while, flings
    /// each rigidbody outward, and schedules every piece and then the root for removal.
    /// </summary>
    private void SpawnDebris(Vector3 pos, Quaternion rot)
    {
        // With no prefab nothing spawns and the debris collider cache keeps its previous contents.
        if (debrisPrefab == null) return;

        GameObject debrisRoot = Instantiate(debrisPrefab, pos, rot);

        // Cache debris colliders and ignore them against the active cube
        CacheDebrisColliders(debrisRoot);
        // At this point _activeCubeColliders holds the most recently spawned cube, or nothing
        // before the first cube exists.
        IgnoreDebrisVsCubeColliders(_activeDebrisColliders, _activeCubeColliders, true);

        if (ignoreDebrisCubeSeconds > 0f)
            StartCoroutine(ReenableDebrisVsCubeAfter(
                new List<Collider>(_activeDebrisColliders),
                new List<Collider>(_activeCubeColliders),
                ignoreDebrisCubeSeconds));

        // Apply velocity impulse to each piece
        Rigidbody[] pieces = debrisRoot.GetComponentsInChildren<Rigidbody>(true);

        // Pieces are thrown along the crusher's forward axis, with a world forward fallback if
        // that vector is near zero.
        Vector3 baseDir = transform.forward;
        if (baseDir.sqrMagnitude < 0.0001f) baseDir = Vector3.forward;

        // Every rigidbody under the root counts as a piece, inactive children included.
        for (int i = 0; i < pieces.Length; i++)
        {
            Rigidbody p = pieces[i];

            // Reset velocities before applying the impulse
            p.linearVelocity = Vector3.zero;
            p.angularVelocity = Vector3.zero;

            Vector3 rand = new Vector3(
                UnityEngine.Random.Range(-debrisRandomSpread, debrisRandomSpread),
                UnityEngine.Random.Range(-debrisRandomSpread, debrisRandomSpread),
                UnityEngine.Random.Range(-debrisRandomSpread, debrisRandomSpread)
            );

            // With rand at zero and forward as (0,0,1), the impulse is (0,0,1) * 3.5 + (0,1,0) * 1
            // = (0,1,3.5); as an impulse, heavier pieces move slower.
            Vector3 impulse = (baseDir + rand).normalized * debrisImpulse + Vector3.up * debrisUpImpulse;

            p.AddForce(impulse, ForceMode.Impulse);
            // The random spin scales with debrisImpulse, at most 3.5 * 0.25 = 0.875 with the
            // defaults.
            p.AddTorque(UnityEngine.Random.insideUnitSphere * (debrisImpulse * 0.25f), ForceMode.Impulse);

            // Each piece shrinks and is destroyed on its own timer.
            StartCoroutine(ShrinkAndDestroy(p.transform, debrisLifetime, shrinkDuration));
        }

        // With the defaults the root goes after 3 + 0.9 + 0.25 = 4.15 s, after the pieces have
        // finished shrinking.
        Destroy(debrisRoot, debrisLifetime + shrinkDuration + 0.25f);
    }

    /// <summary>
    /// Waits lifetime minus shrinkTime (3 - 0.9 = 2.1 s by default), then scales the piece by
    /// shrinkCurve over shrinkTime, so it is gone at about lifetime; a shrinkTime of 0 skips the
    /// loop and destroys it at once.
    /// </summary>
    private IEnumerator ShrinkAndDestroy(Transform t, float lifetime, float shrinkTime)
    {
        if (t == null) yield break;

        Vector3 startScale = t.localScale;

        // wait until near the end of lifetime
        float waitBeforeShrink = Mathf.Max(0f, lifetime - shrinkTime);
        if (waitBeforeShrink > 0f)
            yield return new WaitForSeconds(waitBeforeShrink);

        float elapsed = 0f;
        // The null check ends the loop if the piece was destroyed elsewhere, for example with its
        // root.
        while (elapsed < shrinkTime && t != null)
        {
            elapsed += Time.deltaTime;
            float x = Mathf.Clamp01(elapsed / shrinkTime);
            float s = shrinkCurve.Evaluate(x);
            t.localScale = startScale * s;
            yield return null;
        }

        if (t != null)
            Destroy(t.gameObject);
    }

    /// <summary>
    /// Moves the head frame by frame along the ease curve; a time of zero or less snaps straight to
    /// the target.
    /// </summary>
    private IEnumerator MoveHeadLocal(Vector3 from, Vector3 to, float time)
    {
        if (time <= 0f)
        {
            crusherHead.localPosition = to;
            yield break;
        }

        float t = 0f;
        while (t < time)
        {
            t += Time.deltaTime;
            float n = Mathf.Clamp01(t / time);
            float e = ease.Evaluate(n);
            crusherHead.localPosition = Vector3.LerpUnclamped(from, to, e);
            yield return null;
        }

        // The final assignment lands exactly on the target even if the last frame's curve value
        // was not exactly 1.
        crusherHead.localPosition = to;
    }

}
