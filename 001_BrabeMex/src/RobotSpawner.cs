/*
 * Creates pooled robots, each given a freshly generated algebra problem, either on demand or from
 * a timed coroutine. The coroutine respects a pause flag, a cap on active robots and a per-level
 * quota. SetSpawnQuota should run before StartSpawnSequence: the quota starts at 0, so the loop
 * would otherwise stop at once. Level completion is counted when spawned robots return to the
 * pool, and OnCompleteQuota fires once that count reaches the quota.
 */
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using Photon.Pun;
using UnityEngine;

public class RobotSpawner : MonoBehaviour
{
    public delegate void OnCompleteLevelQuota();
    public OnCompleteLevelQuota OnCompleteQuota;

    [Header("Prefab")]
    [SerializeField] private GameObject robotPrefab;

    [Header("Corral")]
    [SerializeField] private DisplayCorral corral;

    [Header("FX")]
    [SerializeField] private ParticleSystem spawnPoof;
    [SerializeField] private AudioSource spawnNoise;

    [Header("Spawn")]
    [SerializeField] private float spawnInterval = 6f;
    [SerializeField, Min(1)] private int maxActiveRobots = 3;
    [SerializeField] private ObjPool objectPool;
    [SerializeField] private Transform spawnPoint;
    [SerializeField] private ConveyorBeltPhysics conveyorBelt;
    [SerializeField] private AlgebraProblemGenerator algebraProblemGenerator;
    private int spawnedThisLevel;
    private int returnedToPoolThisLevel;
    private int spawnQuota;

    private Coroutine spawnRoutine;

    [Header("Pause")]
    [SerializeField, ReadOnly] private bool isPaused;

    private float nextSpawnTime;

    private void Awake()
    {
        // Registers the prefab with Photon's prefab pool under the key "Robot".
        PhotonNetwork.PrefabPool.RegisterPrefab("Robot", robotPrefab);
        nextSpawnTime = Time.time + spawnInterval;
    }


    [Button]
    public void SpawnRobot()
    {
        // The problem is generated before the pool is asked for a robot, so a failed fetch still
        // consumes one generated problem.
        AlgebraProblemGenerator.ProblemContext problem = algebraProblemGenerator.GenerateProblem();

        GameObject robot = objectPool.GetRandomObj(spawnPoint.position, spawnPoint.rotation);
        if (robot == null) return;

        robot.TryGetComponent<AlgebraRobot>(out AlgebraRobot newRobot);
        if (newRobot == null) return;

        // Robots spawned here are not counted toward the level quota and are not watched for their
        // return to the pool.
        newRobot.Initialize(objectPool, conveyorBelt, problem, algebraProblemGenerator, corral);

        spawnPoof.transform.position = spawnPoint.position;
        spawnNoise.transform.position = spawnPoint.position;
        spawnPoof.Play();
        spawnNoise.Play();
    }

    // Spawn a robot at an overridden specific transform instead of the default spawnpoint -- intended for use on field start
    public AlgebraRobot SpawnRobotAtSpecificLocation(Transform specificTransform)
    {
        AlgebraProblemGenerator.ProblemContext problem = algebraProblemGenerator.GenerateProblem();

        GameObject robot = objectPool.GetRandomObj(specificTransform.position, specificTransform.rotation);
        if (robot == null) return null;

        robot.TryGetComponent<AlgebraRobot>(out AlgebraRobot newRobot);
        if (newRobot == null) return null;

        newRobot.Initialize(objectPool, conveyorBelt, problem, algebraProblemGenerator, corral);

        spawnPoof.transform.position = specificTransform.position;
        spawnNoise.transform.position = specificTransform.position;
        spawnPoof.Play();
        spawnNoise.Play();

        return newRobot;
    }

    [Button]
    public void StartSpawnSequence()
    {
        // Only one sequence runs at a time. StopSpawnSequence clears the handle so the sequence
        // can be started again.
        if (spawnRoutine != null) return;
        nextSpawnTime = Time.time; // start immediately
        spawnRoutine = StartCoroutine(SpawnSequence());
    }
    
    [Button]
    public void PauseSpawning()
    {
        isPaused = true;
    }

    [Button]
    public void ResumeSpawning()
    {
        isPaused = false;
    }

    private IEnumerator SpawnSequence()
    {
        while (true)
        {
            // Checked before the pause and the timer, so the routine ends once the quota has been
            // spawned, even while paused.
            if (spawnedThisLevel >= spawnQuota)
            {
                Debug.LogError("Spawner Dry");
                spawnRoutine = null;
                yield break;
            }

            if (isPaused)
            {
                yield return null;
                continue;
            }

            // Check timer
            if (Time.time < nextSpawnTime)
            {
                yield return null;
                continue;
            }

            // Check active robots
            if (objectPool != null && objectPool.ActiveCount >= maxActiveRobots)
            {
                yield return null;
                continue;
            }

            // Spawn via ObjPool
            GameObject robot = objectPool.GetRandomObj(spawnPoint.position, spawnPoint.rotation);

            // Restart interval timer
            nextSpawnTime = Time.time + Mathf.Max(0.1f, spawnInterval);

            if (robot == null)
            {
                yield return null;
                continue;
            }

            var problem = algebraProblemGenerator.GenerateProblem();

            if (robot.TryGetComponent<AlgebraRobot>(out var r))
            {
                r.Initialize(objectPool, conveyorBelt, problem, algebraProblemGenerator, corral);
                // Only sequence-spawned robots are watched, so only they count toward completing
                // the level.
                r.OnReturnToPool += CheckLevelQuotaOnReturnToPool;
                
                spawnPoof.transform.position = spawnPoint.position;
                spawnNoise.transform.position = spawnPoint.position;
                spawnPoof.Play();
                spawnNoise.Play();
            }

            // Counted whenever the pool returned an object, even one without an AlgebraRobot.
            spawnedThisLevel++;

            // One frame pause for stability
            yield return null;
        }
    }

    private void CheckLevelQuotaOnReturnToPool(AlgebraRobot robot)
    {
        // Unsubscribing keeps a reused pooled robot from being counted twice in a later level.
        robot.OnReturnToPool -= CheckLevelQuotaOnReturnToPool;

        returnedToPoolThisLevel++;
        // With a quota of 5, the fifth return fires OnCompleteQuota.
        if (returnedToPoolThisLevel >= spawnQuota)
        {
            OnCompleteQuota?.Invoke();
        }
    }
    
    public void SetSpawnSettings(float intervalSeconds, int maxActive)
    {
        // Avoids bugs from being set too fast or negative
        spawnInterval = Mathf.Max(0.1f, intervalSeconds);
        maxActiveRobots = Mathf.Max(1, maxActive);

        float timeOfNextSpawn = Time.time + spawnInterval;
        // Min keeps an earlier pending spawn, so changing the settings can pull the next spawn
        // forward but never delays it. For example, with a spawn due at t=20, now t=10 and a new
        // interval of 4, the next spawn is set to 14.
        nextSpawnTime = Mathf.Min(nextSpawnTime, timeOfNextSpawn);
    }

    public void StopSpawnSequence()
    {
        if (spawnRoutine == null) return;
        StopCoroutine(spawnRoutine);
        spawnRoutine = null;
    }

    public void SetSpawnQuota(int totalToSpawn)
    {
        // The quota is at least 1 (0 becomes 1). Resetting both counters starts a fresh level.
        spawnQuota = Mathf.Max(1, totalToSpawn);
        spawnedThisLevel = 0;
        returnedToPoolThisLevel = 0;
    }
}
