using System.Collections;
using System.Collections.Generic;
using Autohand.Demo;
using UnityEngine;

public class AlgebraPieceSpawner : GenericSpawner
{
    public delegate void TutorialDelegate();
    public TutorialDelegate OnPieceGrabbed;
    public TutorialDelegate OnPieceCombined;
    
    [SerializeField] private Autohand.PhysicsGadgetLever lever;
    [SerializeField] private float spawnRate = 10f;
    private float nextSpawnTime;
    private readonly HashSet<AlgebraPiece> allSpawnedPieces = new HashSet<AlgebraPiece>();

    
    [Header("Vacuum")]
    [SerializeField] private Transform vacuumTarget;
    [SerializeField, Min(0.1f)] private float piecesPerSecondToVacuum = 2f;
    [SerializeField] private bool pauseSpawningDuringVacuum = true;
    [Tooltip("How fast the piece flies toward the vacuum target (units/sec).")]
    [SerializeField, Min(0.1f)] private float vacuumMoveSpeed = 6f;
    [Tooltip("If true, pieces with joints connected to something will not be vacuumed (prevents sucking stuck/assembled pieces).")]
    [SerializeField] private bool skipIfJointConnected = true;
    [SerializeField, Min(0f)] private float vacuumSpinUpSeconds = 0.20f;
    
    [Header("Vacuum FX")]
    [SerializeField] private ParticleSystem vacuumParticles;
    
    [Header("Audio")]
    [SerializeField] private AudioSource leverClunkAudioSource;      // One-shot
    [SerializeField] private AudioSource machineWhirStartSource;     // One-shot (startup)
    [SerializeField] private AudioSource machineWhirLoopSource;      // Looping while active
    [SerializeField] private AudioSource machineWhirEndSource;       // One-shot (shutdown)
    [SerializeField] private AudioSource suctionOneShot;
    [SerializeField] private AudioSource vacuumLoop;
    
    [SerializeField] private float triggerThreshold = 0.85f;
    [SerializeField] private float thresholdHysteresis = 0.03f;

    private bool wasAboveThreshold = false;
    private bool isVacuuming = false;
    private Coroutine vacuumRoutine;

    public bool active = true;
    
    private void Update() {
        if (!active) return;
        bool above = EvaluateAboveThreshold();
        HandleAudio(above);

        // wasAboveThreshold is still updated while paused, so resuming after a vacuum does not
        // count as a new lever crossing or bring an immediate spawn.
        if (isVacuuming && pauseSpawningDuringVacuum)
        {
            wasAboveThreshold = above;
            return;
        }

        HandleSpawning(above);
        wasAboveThreshold = above;
    }
    
    public bool allowStick;

    [Header("Sparks")]
    [SerializeField] private ParticleSystem sparks;
    [SerializeField] private AudioSource combineAudio;
    [SerializeField] private AudioSource sparksAudio;

    public void VacuumAll()
    {
        if (isVacuuming) return;
        // Guarded by isVacuuming, but that flag is only set inside the routine after its early
        // exits, so calls made before then are still allowed.
        vacuumRoutine = StartCoroutine(VacuumRoutine());
    }

    /// <summary>
    /// Vacuums up all spawned pieces one-by-one towards the assigned vacuumTarget.
    /// Pieces are removed from the scene once they reach the target.
    /// </summary>
    private IEnumerator VacuumRoutine()
    {
        if (vacuumTarget == null) yield break;
        // Leaves isVacuuming false and skips the loop and particles when there is nothing to
        // vacuum.
        if (allSpawnedPieces.Count == 0) yield break;

        isVacuuming =  true;
        vacuumLoop.Play();
        if (vacuumParticles)
        {
            var em = vacuumParticles.emission;
            em.enabled = true;
            if (!vacuumParticles.isPlaying)
                vacuumParticles.Play(withChildren: true);
        }

        if (vacuumSpinUpSeconds > 0f)
            yield return new WaitForSeconds(vacuumSpinUpSeconds);

        // Example: 2 pieces per second gives a 0.5 s pause between pieces; the 0.01 floor keeps
        // the division finite.
        float interval = 1f / Mathf.Max(0.01f, piecesPerSecondToVacuum);

        // Iterates over a copy, because the combine callbacks can remove pieces from the set
        // during the yields.
        var snapshot = new List<AlgebraPiece>(allSpawnedPieces);
        for (int i = 0; i < snapshot.Count; i++)
        {
            var piece = snapshot[i];
            if (!IsPieceVacuumable(piece)) continue;
            
            if (suctionOneShot)
                suctionOneShot.Play();

            // Pieces are vacuumed one after another; the next piece waits for this whole flight to
            // finish.
            yield return StartCoroutine(VacuumPieceToTarget(piece, vacuumTarget));

            // Only cleanup if the piece still exists and is still free (it can disappear if consumed).
            if (IsPieceVacuumable(piece))
            {
                piece.OnGrabEvent -= OnPieceGrabbedNotify;
                piece.OnCombinedEvent -= OnPieceCombinedNotify;
                // Unsubscribed before pooling, so a reused piece does not raise events twice
                // through old handlers.
                allSpawnedPieces.Remove(piece);
                // Skipped when the flight broke off early, e.g. because the piece was grabbed
                // mid-flight.
                piece.ReturnToObjectPool();
            }

            yield return new WaitForSeconds(interval);
        }
        if (vacuumParticles)
            vacuumParticles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        vacuumLoop.Stop();
        isVacuuming = false;
        vacuumRoutine = null;
    }

    private IEnumerator VacuumPieceToTarget(AlgebraPiece piece, Transform target)
    {
        if (piece == null || target == null) yield break;

        var t = piece.transform;

        // IMPORTANT: grabbing/joint setup can happen one frame after spawn.
        // If we vacuum immediately after SpawnObject, the piece can still be parented/jointed and "lock".
        // So: only vacuum idle pieces (not held, no place point).
        if (!IsPieceVacuumable(piece))
        {
            // Skip this one; it's either held or placed and will just drift back.
            yield break;
        }

        // We intentionally do not detach parents here.
        // Vacuuming is only safe for "free" pieces (not grabbed, not in place), so animating world position is fine.

        // Animate toward the target in world space and shrink as we go.
        var rb = piece.rb;
        bool hadRb = rb != null;

        // Make it safe to overwrite transform motion:
        // - non-kinematic: gravity/collisions would fight and cause "stuck" motion
        // - interpolation: avoids RB lag/jitter by snapping to the latest pose
        // We cache original settings so we can restore the piece afterward (it may get reused by the pool).
        bool cachedKinematic = false;
        RigidbodyInterpolation cachedInterpolation = RigidbodyInterpolation.None;

        if (hadRb)
        {
            cachedKinematic = rb.isKinematic;
            cachedInterpolation = rb.interpolation;

            rb.interpolation = RigidbodyInterpolation.Interpolate;
            // Kinematic while the transform is driven, so gravity and collisions do not fight the
            // lerp.
            rb.isKinematic = true;

            // Clear any existing velocities so we don't get "pull then snap" behavior.
            rb.linearVelocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
        }
        
        Vector3 startPos = t.position;
        Vector3 startScale = t.localScale;
        float distance = Vector3.Distance(startPos, target.position);
        // Example: 3 units at speed 6 takes 0.5 s; very short distances still take at least 0.05
        // s.
        float duration = Mathf.Max(0.05f, distance / Mathf.Max(0.01f, vacuumMoveSpeed));

        float elapsed = 0f;
        while (elapsed < duration)
        {
            // Stops if the piece gets grabbed or placed mid-flight; its scale is restored below.
            if (!IsPieceVacuumable(piece)) break;

            elapsed += Time.deltaTime;
            float u = Mathf.Clamp01(elapsed / duration);

            // Reads target.position every frame, so a moving target is followed.
            t.position = Vector3.Lerp(startPos, target.position, u);
            t.localScale = Vector3.Lerp(startScale, Vector3.zero, u);
            yield return null;
        }

        if (piece != null && target != null && elapsed >= duration)
        {
            t.position = target.position;
            t.localScale = Vector3.zero;
        }
        else if (piece != null)
            t.localScale = startScale;

        // Restore physics state so post-processing/reuse isn't polluted by kinematic/interpolation changes.
        if (hadRb && rb != null)
        {
            // Restores the cached settings, although Initialize forces the piece non-kinematic
            // again on its next spawn.
            rb.isKinematic = cachedKinematic;
            rb.interpolation = cachedInterpolation;
        }
    }
    
    private bool IsPieceVacuumable(AlgebraPiece piece)
    {
        if (piece == null) return false;
        if (!piece.gameObject.activeInHierarchy) return false;

        // Don't vacuum pieces the player currently is moving with hand
        if (piece.grabbable.IsHeld()) return false;

        // Don't vacuum pieces that are in a place point.
        if (piece.grabbable.placePoint != null) return false;
        
        //Don't vacuum composite host
        if (piece.stickable != null && piece.stickable.IsCompositeHost) return false;
        
        return true;
    }

    // ---------- Lever threshold logic ----------

    private bool EvaluateAboveThreshold()
    {
        float value = lever.GetValue();
        float onThreshold  = triggerThreshold;
        // Hysteresis: with 0.85 and 0.03 the machine turns on above 0.85 and stays on until the
        // value drops to 0.82 or below, so the lever does not flicker at the edge.
        float offThreshold = triggerThreshold - thresholdHysteresis;

        if (!wasAboveThreshold)
            return value > onThreshold;
        else
            return value > offThreshold;
    }

    private void HandleAudio(bool above)
    {
        // Entering threshold
        if (above && !wasAboveThreshold)
        {
            OnEnterThresholdAudio();
        }

        // Leaving threshold
        if (!above && wasAboveThreshold)
        {
            OnExitThresholdAudio();
        }
    }

    private void OnEnterThresholdAudio()
    {
        // Clunk SFX (one-shot)
        if (leverClunkAudioSource)
            leverClunkAudioSource.Play();

        // Whir startup SFX
        if (machineWhirStartSource)
            machineWhirStartSource.Play();

        // Start whir loop
        if (machineWhirLoopSource && !machineWhirLoopSource.isPlaying)
            machineWhirLoopSource.Play();
    }

    private void OnExitThresholdAudio()
    {
        // Stop whir loop
        if (machineWhirLoopSource && machineWhirLoopSource.isPlaying)
            machineWhirLoopSource.Stop();

        // Optional shutdown whir
        if (machineWhirEndSource)
            machineWhirEndSource.Play();
    }

    // ---------- Spawning logic ----------

    private void HandleSpawning(bool above)
    {
        if (!above) return;

        if (Time.time >= nextSpawnTime)
        {
            SpawnObject();
            // Example: spawnRate 10 allows at most one spawn every 0.1 s; a spawnRate of 0 gives
            // infinity and stops further spawns.
            nextSpawnTime = Time.time + 1f / spawnRate;
        }
    }
    
    [NaughtyAttributes.Button]
    public override void SpawnObject() {
        GameObject obj = objectPool.GetRandomObj(spawnTransform.position, Quaternion.identity);
        if (obj == null) return;
        // Pooled objects without an AlgebraPiece are taken from the pool but not tracked.
        if (!obj.TryGetComponent(out AlgebraPiece piece) || piece == null) return;
        
        piece.Initialize(objectPool,wallColliders);
        if (obj.TryGetComponent(out FactoryPieceStickable pieceStickable))
            pieceStickable.InitializeSparks(sparks, combineAudio, sparksAudio);
        // Resets the scale because the vacuum leaves pieces at zero scale before they return to
        // the pool.
        obj.transform.localScale = Vector3.one;
        ApplySpawnImpulse(piece.rb);
        if (allowStick) piece.ActivateSticky();
        piece.OnGrabEvent += OnPieceGrabbedNotify;
        piece.OnCombinedEvent +=  OnPieceCombinedNotify;

        // Track lifecycle so vacuum can "consume" all currently-spawned pieces later.
        allSpawnedPieces.Add(piece);
    }

    private void OnPieceGrabbedNotify(AlgebraPiece piece)
    {
        OnPieceGrabbed?.Invoke();
        if (piece == null) return;
        // A one-shot subscription: only the first grab of each piece is reported.
        piece.OnGrabEvent -= OnPieceGrabbedNotify;
    }

    private void OnPieceCombinedNotify(AlgebraPiece piece)
    {
        OnPieceCombined?.Invoke();
        if (piece == null) return;
        piece.OnCombinedEvent -= OnPieceCombinedNotify;
        // Combined pieces leave the tracked set, so the vacuum no longer touches them.
        allSpawnedPieces.Remove(piece);
    }

    public void AllowStick()
    {
        allowStick = true;
        foreach (AlgebraPiece piece in allSpawnedPieces)
        {
            if (piece != null) piece.ActivateSticky();
        }
    }
}
