/*
 * Runs a tutorial as a sequence of serialized steps. Update polls only the current step's
 * completion condition, passing this component as the runner, and ActivateStepAtIndex moves to a
 * step and activates it. Read-only properties expose scene objects so step conditions can inspect
 * them through the runner. The class also spawns, shows and retires a tutorial robot with a poof
 * effect and a spring scale tween. It grows the negative station into view before enabling that
 * station's lever, button and spawner.
 */
using System.Collections;
using Autohand;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;

public class AlgebraFactoryTutorial : MonoBehaviour{
    [Header("Scene Refs")]
    [SerializeField] private PhysicsGadgetLever pieceSpawnLever;
    [SerializeField] private Button rightArrowButton;
    [SerializeField] private AlgebraPieceSpawner algebraPieceSpawner;
    [SerializeField] private AlgebraItemAnalyzer algebraItemAnalyzer;
    [SerializeField] private DisplayCorral displayCorral;
    [SerializeField] private PushablePhysicalButton incinerateButton;
    [SerializeField] private GameObject negativeStationParent;
    [SerializeField] private GameObject negativeStationLever;
    [SerializeField] private GameObject negativeStationButton;
    [SerializeField] private AlgebraPieceSpawner negativeSpawner;
    [SerializeField] private RobotSpawner robotSpawner;
    [SerializeField] private ConveyorBeltPhysics conveyorBelt;
    
    [Header("Tutorial Robot")]
    [SerializeField] private Transform tutorialRobotSpawnTransform;
    [SerializeField] private ParticleSystem tutorialRobotPoof;
    [SerializeField] private ParticleSystem correctParticle;
    private RobotPlacepointManager spawnedRobotPlacepointManager;
    private AlgebraRobot spawnedRobot;
    private bool hasSpawnedRobot;
    
    [SerializeField] private AlgebraTutorialStep[] steps;
    /// <summary>
    /// Only ActivateStepAtIndex changes this, so the tutorial advances only through that call.
    /// </summary>
    private int stepIndex = 0;
    private bool isRunning = false;
    private bool isNegativeStationActive;
    public LeanTweenType testType;

    public PhysicsGadgetLever PieceSpawnLever => pieceSpawnLever;
    public Button RightArrowButton => rightArrowButton;
    public AlgebraPieceSpawner AlgebraPieceSpawner => algebraPieceSpawner;
    public AlgebraItemAnalyzer AlgebraItemAnalyzer => algebraItemAnalyzer;

    public RobotPlacepointManager SpawnedRobotPlacepointManager=> spawnedRobotPlacepointManager;
    public PushablePhysicalButton IncinerateButton => incinerateButton;

    private void Start(){
        if (steps == null || steps.Length == 0){
            Debug.LogWarning("AlgebraFactoryTutorial has no steps.");
            return;
        }
    }
    
    
    public void StartTutorial(){
        isRunning = true;
    }
    
    private void Update(){
        // Step 0 is not polled until StartTutorial or ActivateStepAtIndex sets isRunning. Once any
        // later index is current, polling continues regardless of isRunning.
        if (stepIndex == 0 && !isRunning){
            return;
        }
        // A completed step sits idle here until another index is activated.
        if (steps[stepIndex].IsCompleted){
            return;
        }
        steps[stepIndex].EvaluateComplete(this);
    }

    public void ActivateStepAtIndex(int index){
        // An index past the end is ignored and the current step stays in place.
        if (index >= steps.Length){
            return;
        }
        isRunning = true;
        stepIndex = index;
        steps[index].Activate(this);
    }

    public void EnableTutorialRobotPlacepointManager(){
        if (spawnedRobotPlacepointManager){
            spawnedRobotPlacepointManager.gameObject.SetActive(true);
        }
    }

    public void SpawnOrEnableTutorialRobot(){
        // Later calls reuse the first spawned robot instead of spawning again. If the spawner
        // returns null, hasSpawnedRobot stays false, so the next call tries to spawn again.
        if (hasSpawnedRobot){
            spawnedRobot.gameObject.SetActive(true);
        }else{
            spawnedRobot = robotSpawner.SpawnRobotAtSpecificLocation(tutorialRobotSpawnTransform);
            if (!spawnedRobot){
                Debug.LogError("Spawned robot was null");
                return;
            }
            hasSpawnedRobot = true;
        }
        
        spawnedRobotPlacepointManager = spawnedRobot.placepointManager;
        // The placepoint manager starts hidden; EnableTutorialRobotPlacepointManager shows it
        // later.
        spawnedRobotPlacepointManager.gameObject.SetActive(false);
        tutorialRobotPoof.Stop();
        tutorialRobotPoof.Play();
        // Cancelling first stops any running grow or shrink tween, so the robot restarts cleanly
        // from scale zero and springs to full size over 0.4 s.
        LeanTween.cancel(spawnedRobot.gameObject);
        spawnedRobot.transform.localScale = Vector3.zero;
        LeanTween.scale(spawnedRobot.gameObject, Vector3.one, 0.4f).setEase(LeanTweenType.easeSpring);
    }

    public void DisableTutorialRobot(){
        if (spawnedRobot){
            tutorialRobotPoof.Stop();
            tutorialRobotPoof.Play();
            LeanTween.cancel(spawnedRobot.gameObject);
            spawnedRobot.transform.localScale = Vector3.one;
            LeanTween.scale(spawnedRobot.gameObject, Vector3.zero, 0.4f).setEase(LeanTweenType.easeSpring);
            // The robot's hover screen is put back into the corral before the robot is returned to
            // its pool.
            displayCorral.SetDisplayIntoSlot(spawnedRobot.hoverScreen);
            spawnedRobot.ReturnToObjectPool();
        }
    }

    public void CompleteTutorialRobot(){
        StartCoroutine(CompleteTutorialRobotCoroutine());
    }

    /// <summary>
    /// The correct particle plays for three seconds before the robot is retired.
    /// </summary>
    private IEnumerator CompleteTutorialRobotCoroutine(){
        correctParticle.Play();
        yield return new WaitForSeconds(3);
        DisableTutorialRobot();
    }

    [Button]
    public void ActivateNegativeStation(){
        // The guard keeps repeated calls, including the inspector button, from restarting the grow
        // animation.
        if (!isNegativeStationActive){
            // The lever and button stay hidden while the parent scales from zero to one over one
            // second. OnFinishNegativeStationScale then shows them and turns on the spawner.
            negativeStationLever.SetActive(false);
            negativeStationButton.SetActive(false);
            negativeStationParent.transform.localScale = Vector3.zero;
            negativeStationParent.SetActive(true);
            LeanTween.scale(negativeStationParent, Vector3.one, 1f).setEase(LeanTweenType.easeSpring).setOnComplete(OnFinishNegativeStationScale);
            isNegativeStationActive = true;
        }
    }

    private void OnFinishNegativeStationScale(){
        negativeStationLever.SetActive(true);
        negativeStationButton.SetActive(true);
        negativeSpawner.active = true;
    }
}
