/*
 * Drives the level flow. LoadLevel clones a template from the database and pushes its settings
 * into the problem generator, spawner, pool and belt. It then starts spawning and, on the master
 * client only, a belt-speed ramp, and closes the terminal. When the spawner reports its quota,
 * CompleteLevel stops the belt and ramp, logs the result and shows that level's end page. It also
 * marks the between-levels state, which AdvanceLevel requires before it loads the next index.
 * Named difficulties map to fixed template indices.
 */
using System.Collections;
using NaughtyAttributes;
using Photon.Pun;
using UnityEngine;

public class LevelRegulator : MonoBehaviour
{
    public delegate void CompleteLevelDelegate();
    public CompleteLevelDelegate OnCompleteLevel;
    [SerializeField] private LevelDatabase db;
    [SerializeField] private RobotSpawner spawner;
    [SerializeField] private AlgebraProblemGenerator generator;
    [SerializeField] private ObjPool pool;
    [SerializeField] private ConveyorBeltPhysics conveyorBelt;
    [SerializeField] private RetroTerminalPager terminal;

    [SerializeField, ReadOnly] private int currentLevelIndex;
    /// <summary>
    /// A copy of the template, so in-level changes such as the soda money buff never alter the
    /// database entry.
    /// </summary>
    [SerializeField, ReadOnly] private LevelConfig runtime;
    private Coroutine beltRampRoutine;
    public int DollarValueOfEachRobotForThisLevel => runtime.dollarWorthOfEachRobot;
    /// <summary>
    /// Set only by CompleteLevel and cleared by LoadLevel, so AdvanceLevel does nothing while a
    /// level is running.
    /// </summary>
    private bool isInBetweenLevels;

    /// <summary>
    /// Database positions of the free-play difficulty templates; they sit after indices 0..4, which
    /// CompleteLevel treats as objective levels.
    /// </summary>
    int indexOfEasyLevel = 5;
    int indexOfMediumLevel = 6;
    int indexOfHardLevel = 7;
    int indexOfExpertLevel = 8;

    private void Awake()
    {
        // The spawner meeting its quota is what triggers CompleteLevel.
        spawner.OnCompleteQuota += CompleteLevel;
        
    }


    public void LoadFirstLevel() => LoadLevel(0);

    public void AdvanceLevel()
    {
        if (!isInBetweenLevels)
            return;
        
        // The next index must exist in the database, or GetTemplate throws.
        LoadLevel(currentLevelIndex + 1);

    }

    public void LoadLevel(int index)
    {
        LabReport.Instance.AddWithTimeStamp("Loading level " + (index + 1));
        // Cleared first, so a repeated AdvanceLevel call during this level is ignored.
        isInBetweenLevels = false;
        conveyorBelt.SetOn(true);
        currentLevelIndex = index;
        runtime = Clone(db.GetTemplate(index));
        Apply(runtime);
        runtime.OnStartLevel?.Invoke();
        terminal.CloseTerminalAfterDelay();
    }


    private void CompleteLevel()
    {
        // Only indices 0..4 report objective completion; the difficulty levels at 5..8 do not.
        if (currentLevelIndex < 5)
        {
            VXRLModuleCompletion.CompleteObjective(currentLevelIndex);
        }
        
        LabReport.Instance.AddWithTimeStamp("Level  " +  (currentLevelIndex + 1) + " complete!");
        LabReport.Instance.AddWithTimeStamp("Total robots spawned: " +  runtime.robotsToSpawnTotal);
        
        // Fallback page index for any level the switch does not cover, which is index 4 and up.
        int endPageIndex = 11;
        conveyorBelt.SetOn(false);
        switch (currentLevelIndex)
        {
            case 0:
                endPageIndex = terminal.indexOfLevelOneEndPage;
                break;
            case 1:
                endPageIndex = terminal.indexOfLevelTwoEndPage;
                break;
            case 2:
                endPageIndex = terminal.indexOfLevelThreeEndPage;
                break;
            case 3:
                endPageIndex = terminal.indexOfLevelFourEndPage;

                break;
        }

        terminal.OpenTerminal();
                terminal.ShowPage(endPageIndex, instant: false);

        OnCompleteLevel?.Invoke();
        runtime.OnEndLevel?.Invoke();
        // Set after the events fire, so AdvanceLevel works only once completion handling has run.
        isInBetweenLevels = true;
        if (beltRampRoutine != null)
        {
            StopCoroutine(beltRampRoutine);
            beltRampRoutine = null;
        }
        
    }

    private void Apply(LevelConfig cfg)
    {
        
        generator.SetDifficulty(cfg.mathDifficulty);
        generator.SetAllowAnswersUpTo10(cfg.allowAnswersUpTo10);
        generator.SetAllowNegativeAnswers(cfg.allowNegativeAnswers);
        // The spawner quota and the pool capacity both come from robotsToSpawnTotal, so the pool
        // is sized for the whole level.
        spawner.SetSpawnSettings(cfg.spawnInterval, cfg.maxActiveRobots);
        spawner.SetSpawnQuota(cfg.robotsToSpawnTotal);
        pool.Configure(cfg.robotsToSpawnTotal);

        // Belt
        conveyorBelt.SetBaseSpeed(cfg.conveyorBeltSpeed);
        // Spawning starts before the ramp, which then resets the base speed again on the master
        // client.
        spawner.StartSpawnSequence();
        StartBeltRamp(cfg);
    }

    private void StartBeltRamp(LevelConfig cfg)
    {
        // Non-master clients keep the base speed that Apply set, with no ramp.
        if (!PhotonNetwork.IsMasterClient)
            return;
        if (beltRampRoutine != null)
        {
            StopCoroutine(beltRampRoutine);
            beltRampRoutine = null;
        }

        // Always start this level at its configured base speed.
        conveyorBelt.SetBaseSpeed(cfg.conveyorBeltSpeed);

        if (!cfg.rampBeltOverTime)
            return;

        beltRampRoutine = StartCoroutine(BeltRampCoroutine(
            cfg.conveyorBeltSpeed,
            cfg.beltEndSpeed,
            cfg.beltRampDuration
        ));
    }

    public void SelectDifficultyLevel(string level)
    {
        switch (level)
        {
            case "Easy":
                LoadLevel(indexOfEasyLevel);
                break;
            case "Medium":
                LoadLevel(indexOfMediumLevel);
                break;
            case "Hard":
                LoadLevel(indexOfHardLevel);
                break;
            case "Expert":
                LoadLevel(indexOfExpertLevel);
                break;
        }
    }


    /// <summary>
    /// Linear speed ramp: with start 0.9, end 1.2 and duration 60, the speed is 1.05 after 30 s.
    /// The 0.01 floor avoids dividing by zero.
    /// </summary>
    private IEnumerator BeltRampCoroutine(float start, float end, float duration)
    {
        float t = 0f;
        duration = Mathf.Max(0.01f, duration);

        while (t < duration)
        {
            t += Time.deltaTime;
            float k = Mathf.Clamp01(t / duration);
            float speed = Mathf.Lerp(start, end, k);

            conveyorBelt.SetBaseSpeed(speed);

            yield return null;
        }

        // snap to exact end value
        conveyorBelt.SetBaseSpeed(end);
        // Cleared on a natural finish, so later stop checks do not target a finished coroutine.
        beltRampRoutine = null;
    }
    
    public void SetDollarWorthForLevel(int newWorth)
    {
        runtime.dollarWorthOfEachRobot = newWorth;
    }
    
    

    /// <summary>
    /// Copies field by field; any new LevelConfig field has to be added here, or the runtime copy
    /// keeps its default value.
    /// </summary>
    private static LevelConfig Clone(LevelConfig src) => new()
    {
        mathDifficulty = src.mathDifficulty,
        allowAnswersUpTo10 = src.allowAnswersUpTo10,
        allowNegativeAnswers = src.allowNegativeAnswers,
        robotsToSpawnTotal = src.robotsToSpawnTotal,
        dollarWorthOfEachRobot = src.dollarWorthOfEachRobot,
        spawnInterval = src.spawnInterval,
        maxActiveRobots = src.maxActiveRobots,
        rampOverTime = src.rampOverTime,
        rampDuration = src.rampDuration,
        endSpawnInterval = src.endSpawnInterval,
        conveyorBeltSpeed = src.conveyorBeltSpeed,
        rampBeltOverTime = src.rampBeltOverTime,
        beltRampDuration = src.beltRampDuration,
        beltEndSpeed = src.beltEndSpeed,
        OnStartLevel = src.OnStartLevel,
        OnEndLevel = src.OnEndLevel
    };
}
