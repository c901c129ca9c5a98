/*
 * Runs a fixed educational sequence through a reproductive-tract scene: cervix, crypts, uterus,
 * oviduct choice, egg fertilization with a timed membrane lock, and a return to the birthing room.
 * Start connects handlers to scriptable events, quiz callbacks, trigger and collision delegates,
 * UI buttons and egg-animation events. Most handlers react to an event raised elsewhere, change
 * which scene objects are shown, log a timestamped lab-report line and advance the shared subtitle
 * controller by one entry. The randomly chosen correct oviduct decides the teleport point and the
 * egg placement used later. Flags guard one-shot actions and switch the fertilization retry path.
 */
using UnityEngine;
using BrabeMex.Misc;
using Gasimo.Subtitles;
using NaughtyAttributes;

public class FertilizationGameLoopManager : MonoBehaviour
{
    [Header("LocationManager")]
    [SerializeField] private FertilizationLocationManager locationManager;

    [Header("Subtitler")]
    [SerializeField] private SubtitleController subtitleController;

    [Header("Object Highlighting")]
    [SerializeField] private FertilizationObjectHighlightManager objectHighlightManager;

    [Header("Birthing Room")]
    [SerializeField] private FertilizationPillBottle pillBottle;
    [SerializeField] private GameObject restartButton;

    [Header("ScriptableEvents")]
    [SerializeField] private ScriptableEvent onFirstSubtitleFinishedEvent;
    [SerializeField] private ScriptableEvent activatePillBottleEvent;
    [SerializeField] private ScriptableEvent onQuizOneReadyEvent;
    [SerializeField] private ScriptableEvent onQuizTwoReadyEvent;
    [SerializeField] private ScriptableEvent onCervixLocationHighlightActivate;
    [SerializeField] private ScriptableEvent onCryptsLocationHighlightActivate;
    [SerializeField] private ScriptableEvent activateUterusLocationHighlight;
    [SerializeField] private ScriptableEvent redoUterusLocationHighlight;
    [SerializeField] private ScriptableEvent teleportToOviductsEvent;
    [SerializeField] private ScriptableEvent onFertilizationPanelReadyEvent;
    [SerializeField] private ScriptableEvent onSecondFertilizationReadyEvent;
    [SerializeField] private ScriptableEvent oviductNarrationFinishedEvent;

    [Header("Quizes")]
    [SerializeField] private FertilizationQuiz quizOne;
    [SerializeField] private FertilizationQuiz quizTwo;

    [Header("Reproductive Skinned Mesh")]
    [SerializeField] private SkinnedMeshRenderer reproductiveSkinnedMeshRendererStageOne;
    [SerializeField] private GameObject reproductiveParentStageOne;
    [SerializeField] private GameObject reproductiveParentStageTwo;

    [Header("Cervix")]
    [SerializeField] private GameObject cervixLocationHighlight;
    [SerializeField] private TriggerDelegateObject cervixLocationHighlightTrigger;
    [SerializeField] private ParticleSystem[] cervixSpermParticleSystems;
    [SerializeField] private GameObject cervixObjectParent;

    [Header("Crypts")]
    [SerializeField] private Transform cryptsTeleportPoint;
    [SerializeField] private GameObject cryptsObjectParent;
    [SerializeField] private GameObject cryptsLocationHighlight;
    [SerializeField] private ParticleSystem[] cryptsSpermParticleSystems;
    [SerializeField] private VXRLTelePortal cryptsLocationHighlightPortal;

    [Header("Uterus")]
    [SerializeField] private Transform uterusTeleportPoint;
    [SerializeField] private GameObject uterusObjectParent;
    [SerializeField] private CollisionDelegateObject uterusHighlightCollisionDelegate;
    [SerializeField] private GameObject uterusHighlightObject;
    [SerializeField] private MagneticSpermParticle[] uterusSpermParticles;
    [SerializeField] private Material uterusContractionMaterial;
    [SerializeField] private Material uterusDefaultMaterial;
    [SerializeField] private ParticleSystem[] chemoAttractantParticles;
    [SerializeField] private Transform[] chemoAttractantParticlesTransformParents;
    [SerializeField] private Canvas uterusUICanvas;
    [SerializeField] private GameObject contractUIParent;
    [SerializeField] private GameObject chemoattractantsUIParent;
    [SerializeField] private UnityEngine.UI.Button contractButton;
    [SerializeField] private UnityEngine.UI.Button chooseLeftOviductButton;
    [SerializeField] private UnityEngine.UI.Button chooseRightOviductButton;
    [SerializeField] private TriggerDelegateObject rightOviductTrigger;
    [SerializeField] private TriggerDelegateObject leftOviductTrigger;
    [SerializeField] private SubtitleSequenceData uterusIncorrectSubtitle;
    [SerializeField] private FertilizationSubtitleSO uterusIncorrectSubtitleSO;
    [SerializeField] private GameObject[] uterusLocationHighlights;
    /// <summary>
    /// Set by the button, collision and inspector-test paths. Only TouchUterus reads it, so
    /// repeated hand contacts start the contraction once.
    /// </summary>
    private bool hasBegunUterusContraction;
    /// <summary>
    /// Written only by BeginChemoattractantParticles: true when random index 0 was picked. Until
    /// then it keeps its default of false, so the right side counts as correct.
    /// </summary>
    private bool isCorrectOviductLeft;
    /// <summary>
    /// Keeps the random side from being picked again when the highlights are re-enabled, so the
    /// correct oviduct stays fixed across wrong guesses.
    /// </summary>
    private bool hasPlayedChemoAttractantParticles;

    [Header("Oviducts")]
    [SerializeField] private Transform rightOviductsTeleportPoint;
    [SerializeField] private Transform leftOviductsTeleportPoint;
    [SerializeField] private GameObject oviductsObjectParent;
    [SerializeField] private GameObject leftCiliaStageTwo;
    [SerializeField] private GameObject rightCiliaStageTwo;
    [SerializeField] private GameObject spermParentOviducts;
    /// <summary>
    /// Start sets this to the left point, and a correct oviduct choice replaces it. CompleteUterus
    /// teleports the player to whatever it holds at that moment.
    /// </summary>
    private Transform currentOviductsTeleportPoint;
    [SerializeField] private GameObject[] oviductToOvaryBlockers;
    /// <summary>
    /// Local placements of eggParent, one pair per oviduct. They are applied when that side is
    /// chosen correctly. Rotations are Euler angles in degrees and are turned into a quaternion at
    /// assignment.
    /// </summary>
    private Vector3 leftOviductEggLocalPosition = Vector3.zero;
    private Vector3 rightOviductEggLocalPosition = new Vector3(15.57f, 0.301f, -12.1f);
    private Vector3 leftOviductEggLocalRotation = Vector3.zero;
    private Vector3 rightOviductEggLocalRotation = new Vector3(0,78.927f,0);

    [Header("Egg")]
    [SerializeField] private GameObject eggParent;
    [SerializeField] private FertilizationAnimationManager eggAnimationManager;
    [SerializeField] private UnityEngine.UI.Button beginFirtilizationButton;
    [SerializeField] private UnityEngine.UI.Button lockMembraneButton;
    [SerializeField] private GameObject eggSpermParent;
    
    [SerializeField] private GameObject fertilizationPanelCanvas;
    [SerializeField] private GameObject fertilizationPanelPulseBackground;
    [SerializeField] private GameObject fertilizationPanelBeginPage;
    [SerializeField] private GameObject fertilizationPanelQTEPage;
    [SerializeField] private GameObject fertilizationPanelFunFactsPage;
    [SerializeField] private LeanTweenType fertilizationCanvasScaleType;
    [SerializeField] private GameObject fertilizationPanelBobArrow;
    [SerializeField] private FastTimeUI fertilizationTimer;
    [SerializeField] private SubtitleSequenceData failedFertilizationSubtitle;
    [SerializeField] private FertilizationSubtitleSO failedFertilizationSubtitleSO;
    /// <summary>
    /// Hold the placement most recently applied to eggParent by a correct oviduct choice.
    /// </summary>
    private Vector3 eggParentSetPos;
    private Vector3 eggParentSetRot;

    [SerializeField] private TriggerDelegateObject ovaryEnterTrigger;
    private bool hasEnteredOvary;
    
    /// <summary>
    /// Awake applies the first density with fog switched off. TeleportToOviducts applies the
    /// second. RenderSettings.fogDensity only has a visible effect while RenderSettings.fog is
    /// true.
    /// </summary>
    private float section1FogDensity = 0.06f;
    private float section2FogDensity = 0.015f;

    [SerializeField] private GameObject backToBirthingRoomLocationHighlightTriggerParent;
    [SerializeField] private TriggerDelegateObject backToBirthingRoomLocationHighlightTrigger;
    /// <summary>
    /// Becomes true when the lock-membrane timer runs out. After that, EndFirstFertilization stops
    /// advancing subtitles and WaitToEnableQTE skips its 12-second wait.
    /// </summary>
    private bool isRedoingFertilization;
    /// <summary>
    /// Target scale for the panel's grow tween. The panel itself is kept at zero scale until
    /// ActivateFertilizationPanel runs.
    /// </summary>
    private Vector3 fertilizationPanelOriginalScale;

    [Header("Audio")]
    [SerializeField] private AudioSource cervixOpenAudioSource;
    [SerializeField] private AudioSource correctActionAudioSource;
    [SerializeField] private AudioSource uterusContractAudioSource;
    [SerializeField] private AudioSource triumphantAudioSource;

    [Button("Play Uterus Contract")]
    private void TestUterusContract()
    {
        hasBegunUterusContraction = true;
        correctActionAudioSource.Play();
        Debug.LogError("Hand CONTACT!!");
        BeginUterusContraction();
    }

    /// <summary>
    /// Runs before any Start, so the first section opens with fog off and the section-one density
    /// already set.
    /// </summary>
    private void Awake()
    {
        RenderSettings.fog = false;
        RenderSettings.fogDensity = section1FogDensity;
    }

    private void Start()
    {
        // Reading .material returns this renderer's own material instance. It is cached so
        // FinishUterusContraction can restore it after the contraction material is swapped in.
        uterusDefaultMaterial = reproductiveSkinnedMeshRendererStageOne.material;

        onFirstSubtitleFinishedEvent.onEventRaised += OnFirstSubtitleFinished;
        activatePillBottleEvent.onEventRaised += ActivatePillBottle;
        onQuizOneReadyEvent.onEventRaised += OpenQuizOne;
        onQuizTwoReadyEvent.onEventRaised += OpenQuizTwo;

        onCervixLocationHighlightActivate.onEventRaised += OnShowCervixLocationHighlight;
        cervixLocationHighlightTrigger.OnTriggerEnterEvent += CompleteCervix;

        onCryptsLocationHighlightActivate.onEventRaised += OnShowCryptsLocationHighlight;
        cryptsLocationHighlightPortal.onTeleport.AddListener(CompleteCrypts);
        activateUterusLocationHighlight.onEventRaised += EnableUterusLocationHighlights;
        redoUterusLocationHighlight.onEventRaised += RedoUterusLocationHighlights;
        teleportToOviductsEvent.onEventRaised += CompleteUterus;
        oviductNarrationFinishedEvent.onEventRaised += DisableOviductToOvaryBlockers;

        onFertilizationPanelReadyEvent.onEventRaised += ActivateFertilizationPanel;
        beginFirtilizationButton.onClick.AddListener(BeginFertilization);
        eggAnimationManager.OnFertilizationOneEnd += () => {EndFirstFertilization();};
        eggAnimationManager.OnFertilizationTwoBegin += BeginSecondFertilization;
        // LockMembrane is a coroutine because it waits seven seconds before resuming music, so the
        // click has to start it rather than call it.
        lockMembraneButton.onClick.AddListener(() => {StartCoroutine(LockMembrane());});

        cervixLocationHighlight.SetActive(false);
        cryptsLocationHighlight.SetActive(false);

        quizOne.OnAnswerCorrect += OnCompleteQuizOne;
        quizTwo.OnAnswerCorrect += OnCompleteQuizTwo;

        quizOne.OnAnswerIncorrect += OnAnswerQuizQuestionIncorrect;
        quizTwo.OnAnswerIncorrect += OnAnswerQuizQuestionIncorrect;

        uterusHighlightCollisionDelegate.OnCollisionEnterEvent += TouchUterus;
        contractButton.onClick.AddListener(TouchUterusButton);

        leftOviductTrigger.OnTriggerEnterEvent += SelectLeftOviductTrigger;
        rightOviductTrigger.OnTriggerEnterEvent += SelectRightOviductTrigger;

        chooseLeftOviductButton.onClick.AddListener(SelectLeftOviduct);
        chooseRightOviductButton.onClick.AddListener(SelectRightOviduct);

        objectHighlightManager.OnBeginUterusContractSection += EnableUterusContractUI;
        // Default teleport target until the player picks the correct oviduct.
        currentOviductsTeleportPoint = leftOviductsTeleportPoint;

        fertilizationPanelOriginalScale = new Vector3(1.3f,1.3f,1.3f);

        // The panel starts hidden and at zero scale so ActivateFertilizationPanel can grow it from
        // nothing. The begin page is the one shown when it first opens.
        fertilizationPanelCanvas.SetActive(false);
        fertilizationPanelCanvas.transform.localScale = Vector3.zero;
        fertilizationPanelBeginPage.SetActive(true);
        fertilizationPanelQTEPage.SetActive(false);
        fertilizationPanelPulseBackground.SetActive(false);
        fertilizationPanelBobArrow.SetActive(false);

        ovaryEnterTrigger.OnTriggerEnterEvent += CheckPlayerEnterOvary;
        // The blockers stay active until the oviduct narration event calls
        // DisableOviductToOvaryBlockers.
        foreach (GameObject o in oviductToOvaryBlockers)
        {
            o.SetActive(true);
        }

        backToBirthingRoomLocationHighlightTrigger.OnTriggerEnterEvent += CompleteEgg;
    }

    private void OnDestroy()
    {
        // The events are assets that outlive the scene, so this object's handlers are removed
        // with it.
        onFirstSubtitleFinishedEvent.onEventRaised -= OnFirstSubtitleFinished;
        activatePillBottleEvent.onEventRaised -= ActivatePillBottle;
        onQuizOneReadyEvent.onEventRaised -= OpenQuizOne;
        onQuizTwoReadyEvent.onEventRaised -= OpenQuizTwo;
        onCervixLocationHighlightActivate.onEventRaised -= OnShowCervixLocationHighlight;
        onCryptsLocationHighlightActivate.onEventRaised -= OnShowCryptsLocationHighlight;
        activateUterusLocationHighlight.onEventRaised -= EnableUterusLocationHighlights;
        redoUterusLocationHighlight.onEventRaised -= RedoUterusLocationHighlights;
        teleportToOviductsEvent.onEventRaised -= CompleteUterus;
        oviductNarrationFinishedEvent.onEventRaised -= DisableOviductToOvaryBlockers;
        onFertilizationPanelReadyEvent.onEventRaised -= ActivateFertilizationPanel;
    }

    private void RedoUterusLocationHighlights()
    {
        // After seven seconds the highlights and the chemoattractant UI return. The particles do
        // not restart, because hasPlayedChemoAttractantParticles is already set.
        StartCoroutine(EnableUterusHighlightsAfterDelay());
    }

    private void OnFirstSubtitleFinished()
    {
        StartCoroutine(WaitToStartSubtitleTwo());
    }

    /// <summary>
    /// Leaves a five-second gap between the first subtitle ending and the next one starting.
    /// </summary>
    private System.Collections.IEnumerator WaitToStartSubtitleTwo()
    {
        yield return new WaitForSeconds(5);
        subtitleController.PlayNextSubtitle();
    }

    private void ActivatePillBottle()
    {
        pillBottle.gameObject.SetActive(true);
        pillBottle.ActivateArrow();
    }

    private void OpenQuizOne()
    {
        quizOne.OpenQuiz();
    }

    private void OpenQuizTwo()
    {
        quizTwo.OpenQuiz();
    }

    /// <summary>
    /// Logs the title and chosen answer that the quiz passes along with its correct-answer
    /// callback, then moves the narration on.
    /// </summary>
    private void OnCompleteQuizOne(string quizTitle, string answerLabel)
    {
        subtitleController.PlayNextSubtitle();
        LabReport.Instance.AddWithTimeStamp("Player completed quiz! Quiz name: "+quizTitle+" - Answer: "+answerLabel);
    }

    /// <summary>
    /// Both quizzes share this handler. Each quiz passes its own incorrect-answer subtitle data.
    /// The narration does not advance, so the same question stays open.
    /// </summary>
    private void OnAnswerQuizQuestionIncorrect(SubtitleSequenceData subtitle, FertilizationSubtitleSO subtitleSO, string quizTitle, string answerLabel)
    {
        subtitleController.PlayIncorrectAnswerSubtitle(subtitle, subtitleSO);
        LabReport.Instance.AddWithTimeStamp("Player answered quiz incorrectly. Quiz name: "+quizTitle+" - Answer: "+answerLabel);
    }

    /// <summary>
    /// Called from EndTimer when the membrane was not locked in time. It reuses the
    /// incorrect-answer subtitle path with the failed-fertilization lines.
    /// </summary>
    private void OnFailFertilization(SubtitleSequenceData subtitle, FertilizationSubtitleSO subtitleSO)
    {
        subtitleController.PlayIncorrectAnswerSubtitle(subtitle, subtitleSO);
        LabReport.Instance.AddWithTimeStamp("Player did not seal the egg in time, causing polyspermy.");
    }

    private void OnCompleteQuizTwo(string quizTitle, string answerLabel)
    {
        subtitleController.PlayNextSubtitle();
        LabReport.Instance.AddWithTimeStamp("Player completed quiz! Quiz name: "+quizTitle+" - Answer: "+answerLabel);
    }

    private void OnShowCervixLocationHighlight()
    {
        cervixLocationHighlight.SetActive(true);
    }

    private void CompleteCervix(Collider other)
    {
        // Only the Player-tagged collider completes the cervix. Other colliders entering the
        // trigger are ignored.
        if (other.CompareTag("Player"))
        {
            cervixLocationHighlight.SetActive(false);

            foreach (ParticleSystem ps in cervixSpermParticleSystems)
            {
                ps.Stop();
            }
            LabReport.Instance.AddWithTimeStamp("Player completed cervix region.");

            // The coroutine waits one second, animates the cervix blend shape and then starts the
            // timed teleport into the crypts.
            StartCoroutine(OpenCervixAnimationCoroutine());
        }
    }

    private void EnableUterusContractUI()
    {
        uterusUICanvas.gameObject.SetActive(true);
        contractUIParent.gameObject.SetActive(true);
    }

    /// <summary>
    /// Swaps the contract controls for the chemoattractant controls on the same canvas.
    /// </summary>
    private void EnableUterusOviductsUI()
    {
        uterusUICanvas.gameObject.SetActive(true);
        contractUIParent.gameObject.SetActive(false);
        chemoattractantsUIParent.gameObject.SetActive(true);
    }

    private void TouchUterusButton()
    {
        // Physics.IgnoreLayerCollision changes a global setting that persists after this call, so
        // these two layers stop colliding everywhere in the scene.
        Physics.IgnoreLayerCollision(8, 16, true);
        hasBegunUterusContraction = true;
        correctActionAudioSource.Play();
        BeginUterusContraction();
    }

    private void TouchUterus(Collision other)
    {
        // The flag makes only the first hand contact start the contraction. IsTaggedAs is used
        // here, while the other handlers use CompareTag.
        if (!hasBegunUterusContraction && other.gameObject.IsTaggedAs("hand"))
        {
            Physics.IgnoreLayerCollision(8, 16, true);
            hasBegunUterusContraction = true;
            correctActionAudioSource.Play();
            Debug.LogError("Hand CONTACT!!");

            BeginUterusContraction();
        }
    }

    // UTERUS CONTRACTION
    private void BeginUterusContraction()
    {
        uterusContractAudioSource.Play();
        uterusHighlightObject.SetActive(false);

        PlayUterusContractionBlendShape();

        reproductiveSkinnedMeshRendererStageOne.material = uterusContractionMaterial;
        foreach (MagneticSpermParticle mag in uterusSpermParticles)
        {
            mag.enableMagnetization = true;
        }
    }

    private void PlayUterusContractionBlendShape()
    {
        // The canvas hides as soon as the contraction starts, so the contract button cannot be
        // pressed while the cycles run.
        uterusUICanvas.gameObject.SetActive(false);

        int currentCycle = 0;
        int totalCycles = 8;
        // Each cycle is a 1.5 s expand plus a 1.5 s retract, so 3 s. Eight cycles run 24 s. The
        // fade therefore starts at 24 − 5 = 19 s and its 5 s tween ends at 24 s, together with the
        // last retract.
        float soundEndDelay = (3f * totalCycles) - 5f;
        bool subtitlePlayed = false;

        LeanTween.delayedCall(gameObject, soundEndDelay, () =>
        {
            // The fade starts from whatever volume the source has when the delayed call fires, not
            // from a fixed value.
            LeanTween.value(gameObject, uterusContractAudioSource.volume, 0f, 5f)
        .setOnUpdate((float value) =>
        {
            uterusContractAudioSource.volume = value;
        })
        .setOnComplete(() =>
        {
            uterusContractAudioSource.Stop();
        });
        });

        // Each cycle starts the next one from its retract tween's completion callback.
        // currentCycle and subtitlePlayed are captured by the closures, so every callback shares
        // one count.
        void PlayCycle()
        {
            // Expand wall
            LeanTween.value(gameObject, 0f, 4f, 1.5f)
                .setOnUpdate((float value) =>
                {
                    // Blend shape index 2 is driven between weights 0 and 4 only. The same index
                    // and range are used for the retract.
                    reproductiveSkinnedMeshRendererStageOne.SetBlendShapeWeight(2, value);
                })
                .setOnComplete(() =>
                {
                    // Retract wall
                    LeanTween.value(gameObject, 4f, 0f, 1.5f)
                        .setOnUpdate((float value) =>
                        {
                            reproductiveSkinnedMeshRendererStageOne.SetBlendShapeWeight(2, value);
                        })
                        .setOnComplete(() =>
                        {
                            currentCycle++;

                            // Play subtitle at halfway point
                            if (!subtitlePlayed && currentCycle >= totalCycles / 2)
                            {
                                subtitlePlayed = true; // Ensure it's only called once
                                subtitleController.PlayNextSubtitle();
                            }

                            if (currentCycle < totalCycles)
                            {
                                PlayCycle(); // Continue to next cycle
                            }
                            else
                            {
                                FinishUterusContraction(); // Stop after all cycles
                            }
                        });
                });
        }

        // Start the animation loop
        PlayCycle();
    }

    private void FinishUterusContraction()
    {
        // Puts back the material instance cached in Start.
        reproductiveSkinnedMeshRendererStageOne.material = uterusDefaultMaterial;
        // The fade tween's completion also stops this source. With matching timings, whichever
        // callback runs first ends playback.
        uterusContractAudioSource.Stop();
    }

    /// <summary>
    /// Reached both from the activate event and, after a delay, from the redo event. Only the first
    /// call picks the chemoattractant side.
    /// </summary>
    private void EnableUterusLocationHighlights()
    {
        foreach (GameObject go in uterusLocationHighlights)
        {
            go.SetActive(true);
        }
        EnableUterusOviductsUI();

        if(!hasPlayedChemoAttractantParticles)
        {
            hasPlayedChemoAttractantParticles = true;
            BeginChemoattractantParticles();
        }
    }

    private System.Collections.IEnumerator EnableUterusHighlightsAfterDelay()
    {
        yield return new WaitForSeconds(7f);
        EnableUterusLocationHighlights();
    }

    private void DisableUterusLocationHighlights()
    {
        foreach(GameObject go in uterusLocationHighlights)
        {
            go.SetActive(false);
        }
    }

    private void BeginChemoattractantParticles()
    {
        // Integer Random.Range excludes its upper bound, so the index runs from 0 to Length − 1.
        // With two parents it is 0 or 1. The array must hold at least one parent, or the indexing
        // below fails.
        int chosenParticleSide = Random.Range(0,chemoAttractantParticlesTransformParents.Length);

        foreach(ParticleSystem ips in chemoAttractantParticles)
        {
            ips.Play();
            // Each particle system is moved under the chosen parent and its local pose reset to
            // zero, so it emits from that side's position and orientation.
            ips.transform.parent = chemoAttractantParticlesTransformParents[chosenParticleSide];
            ips.transform.localPosition = Vector3.zero;
            ips.transform.localRotation = Quaternion.identity;
        }

        // Index 0 counts as the left oviduct. Any other index makes the right one correct.
        isCorrectOviductLeft = chosenParticleSide == 0 ? true:false;
    }

    /// <summary>
    /// UI-button version of the left choice. A correct pick moves the oviduct sperm group to the
    /// left teleport point, records it for CompleteUterus, plays the success sound, advances
    /// narration, hides the uterus UI and places the egg for the left side. A wrong pick plays the
    /// incorrect subtitle and nothing else changes.
    /// </summary>
    private void SelectLeftOviduct()
    {
        if(isCorrectOviductLeft)
        {
            spermParentOviducts.transform.position = leftOviductsTeleportPoint.transform.position;
            spermParentOviducts.transform.rotation = leftOviductsTeleportPoint.transform.rotation;
            currentOviductsTeleportPoint = leftOviductsTeleportPoint;

            correctActionAudioSource.Play();
            subtitleController.PlayNextSubtitle();

            uterusUICanvas.gameObject.SetActive(false);

            eggParentSetPos = leftOviductEggLocalPosition;
            eggParentSetRot = leftOviductEggLocalRotation;
            eggParent.transform.localPosition = eggParentSetPos;
            eggParent.transform.localRotation = Quaternion.Euler(eggParentSetRot);

            LabReport.Instance.AddWithTimeStamp("Player selected the correct oviduct!");
        }
        else
        {
            subtitleController.PlayIncorrectAnswerSubtitle(uterusIncorrectSubtitle, uterusIncorrectSubtitleSO);
            LabReport.Instance.AddWithTimeStamp("Player selected the incorrect oviduct.");
        }
        
        // The highlights turn off on both outcomes. They only come back through the activate or
        // redo events.
        DisableUterusLocationHighlights();
    }

    /// <summary>
    /// Mirror of SelectLeftOviduct. It succeeds when the left side was not chosen, so it also
    /// succeeds before any side has been picked.
    /// </summary>
    private void SelectRightOviduct()
    {
        if(!isCorrectOviductLeft)
        {
            spermParentOviducts.transform.position = rightOviductsTeleportPoint.transform.position;
            spermParentOviducts.transform.rotation = rightOviductsTeleportPoint.transform.rotation;
            currentOviductsTeleportPoint = rightOviductsTeleportPoint;

            correctActionAudioSource.Play();
            subtitleController.PlayNextSubtitle();

            uterusUICanvas.gameObject.SetActive(false);

            eggParentSetPos = rightOviductEggLocalPosition;
            eggParentSetRot = rightOviductEggLocalRotation;
            eggParent.transform.localPosition = eggParentSetPos;
            eggParent.transform.localRotation = Quaternion.Euler(eggParentSetRot);

            LabReport.Instance.AddWithTimeStamp("Player selected the correct oviduct!");
        }
        else
        {
            subtitleController.PlayIncorrectAnswerSubtitle(uterusIncorrectSubtitle, uterusIncorrectSubtitleSO);
            LabReport.Instance.AddWithTimeStamp("Player selected the incorrect oviduct.");
        }
        
        DisableUterusLocationHighlights();
    }

    /// <summary>
    /// Walk-in version of the left choice. It does the same work as SelectLeftOviduct but only
    /// reacts to the Player-tagged collider.
    /// </summary>
    private void SelectLeftOviductTrigger(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            if(isCorrectOviductLeft)
            {
                currentOviductsTeleportPoint = leftOviductsTeleportPoint;
                spermParentOviducts.transform.position = leftOviductsTeleportPoint.transform.position;
                spermParentOviducts.transform.rotation = leftOviductsTeleportPoint.transform.rotation;

                correctActionAudioSource.Play();
                subtitleController.PlayNextSubtitle();

                uterusUICanvas.gameObject.SetActive(false);

                eggParentSetPos = leftOviductEggLocalPosition;
                eggParentSetRot = leftOviductEggLocalRotation;
                eggParent.transform.localPosition = eggParentSetPos;
                eggParent.transform.localRotation = Quaternion.Euler(eggParentSetRot);

                LabReport.Instance.AddWithTimeStamp("Player selected the correct oviduct!");
            }
            else
            {
                subtitleController.PlayIncorrectAnswerSubtitle(uterusIncorrectSubtitle, uterusIncorrectSubtitleSO);
                LabReport.Instance.AddWithTimeStamp("Player selected the incorrect oviduct.");
            }

            DisableUterusLocationHighlights();
        }
    }

    /// <summary>
    /// Walk-in version of the right choice, gated by the Player tag like its left counterpart.
    /// </summary>
    private void SelectRightOviductTrigger(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            if(!isCorrectOviductLeft)
            {
                
                spermParentOviducts.transform.position = rightOviductsTeleportPoint.transform.position;
                spermParentOviducts.transform.rotation = rightOviductsTeleportPoint.transform.rotation;
                currentOviductsTeleportPoint = rightOviductsTeleportPoint;

                correctActionAudioSource.Play();
                subtitleController.PlayNextSubtitle();

                uterusUICanvas.gameObject.SetActive(false);

                eggParentSetPos = rightOviductEggLocalPosition;
                eggParentSetRot = rightOviductEggLocalRotation;
                eggParent.transform.localPosition = eggParentSetPos;
                eggParent.transform.localRotation = Quaternion.Euler(eggParentSetRot);

                LabReport.Instance.AddWithTimeStamp("Player selected the correct oviduct!");
            }
            else
            {
                subtitleController.PlayIncorrectAnswerSubtitle(uterusIncorrectSubtitle, uterusIncorrectSubtitleSO);
                LabReport.Instance.AddWithTimeStamp("Player selected the incorrect oviduct.");
            }

            DisableUterusLocationHighlights();
        }
    }

    private void OnShowCryptsLocationHighlight()
    {
        cryptsLocationHighlight.SetActive(true);
    }

    private void ActivateFertilizationPanel()
    {
        // The scale is reset before activation, so every call grows the panel from zero even if an
        // earlier tween left it at full size.
        fertilizationPanelCanvas.transform.localScale = Vector3.zero;
        fertilizationPanelCanvas.SetActive(true);
        fertilizationPanelBobArrow.SetActive(true);

        // One-second scale tween to the fixed 1.3 scale, with the easing type chosen in the
        // inspector.
        LeanTween.scale(fertilizationPanelCanvas, fertilizationPanelOriginalScale, 1f).setEase(fertilizationCanvasScaleType);
    }

    private void DisableOviductToOvaryBlockers()
    {
        foreach(GameObject o in oviductToOvaryBlockers)
        {
            o.SetActive(false);
        }
    }

    /// <summary>
    /// Runs once: the flag and the deactivation of the trigger object both keep later entries from
    /// advancing narration again.
    /// </summary>
    private void CheckPlayerEnterOvary(Collider other)
    {
        if (!hasEnteredOvary && other.gameObject.CompareTag("Player"))
        {
            // Unity's object-to-bool conversion also rejects destroyed objects. The step limit is
            // only changed when both the manager and its player exist. This lowers it from the 75
            // set on the oviduct teleport to 45.
            if (LocalPlayerManager.GetInstance && LocalPlayerManager.GetInstance.aHPlayer)
            {
                LocalPlayerManager.GetInstance.aHPlayer.maxStepAngle = 45f;
            }

            hasEnteredOvary = true;
            ovaryEnterTrigger.gameObject.SetActive(false);

            subtitleController.PlayNextSubtitle();
        }
    }

    private void BeginFertilization()
    {
        // The button is disabled so a second click cannot restart the first fertilization
        // animation.
        beginFirtilizationButton.interactable = false;
        fertilizationPanelCanvas.gameObject.SetActive(false);
        subtitleController.PlayNextSubtitle();
        eggAnimationManager.BeginFertilizationOne();
        LabReport.Instance.AddWithTimeStamp("Fertilization of the egg has begun.");
        subtitleController.StopMusicSource();

        fertilizationPanelBobArrow.SetActive(false);
    }

    private void EndFirstFertilization()
    {
        // On a retry the first fertilization ending does not move the narration forward a second
        // time.
        if(!isRedoingFertilization)
        {
            subtitleController.PlayNextSubtitle();
        }
    }

    private void BeginSecondFertilization()
    {
        StartCoroutine(WaitToEnableQTE());
    }

    private System.Collections.IEnumerator WaitToEnableQTE()
    {
        // The first attempt gives the second fertilization animation 12 s before the lock prompt
        // appears. Retries arrive here after WaitAndTrySecondFertilizationAgain's own delays, so
        // they skip this wait.
        if(!isRedoingFertilization)
        {
            yield return new WaitForSeconds(12f);
        }
        // The canvas scale is not reset here, so the panel reappears at the size its earlier grow
        // tween left it.
        fertilizationPanelCanvas.SetActive(true);

        lockMembraneButton.interactable = true;
        fertilizationPanelPulseBackground.SetActive(true);

        fertilizationPanelBeginPage.SetActive(false);
        fertilizationPanelQTEPage.SetActive(true);

        PulseFertilizationCanvasBackground();

        fertilizationPanelBobArrow.SetActive(true);

        // The timer is reconfigured and restarted on every attempt. If it completes before the
        // player locks the membrane, EndTimer handles the failure.
        fertilizationTimer.SetupTimer(15f, false, false, true, 0, 0, 15);
        fertilizationTimer.RestartTimer();
        fertilizationTimer.OnFastTimerComplete += EndTimer;
    }

    private void EndTimer()
    {
        // EndTimer unsubscribes itself first, so the handler added on each attempt runs only once
        // and retries do not stack handlers.
        fertilizationTimer.OnFastTimerComplete -= EndTimer;
        isRedoingFertilization = true;

        OnFailFertilization(failedFertilizationSubtitle, failedFertilizationSubtitleSO);
        fertilizationPanelPulseBackground.SetActive(false);

        StartCoroutine(WaitAndTrySecondFertilizationAgain());
    }

    private System.Collections.IEnumerator WaitAndTrySecondFertilizationAgain()
    {
        // The lock button stays disabled through both waits, so the player cannot lock the egg
        // while the sperm reset and the subtitle replay.
        lockMembraneButton.interactable = false;
        yield return new WaitForSeconds(11f);
        eggAnimationManager.ResetFertilizationSpermTwo();
        subtitleController.ReplayCurrentSubtitle();

        yield return new WaitForSeconds(11f);
        // The animation manager's own event is raised, so BeginSecondFertilization runs again and
        // shows the prompt at once, because isRedoingFertilization is set. Any other subscribers
        // run too. The retry prompt appears 22 s after the failure.
        eggAnimationManager.OnFertilizationTwoBegin?.Invoke();
        eggAnimationManager.BeginFertilizationTwo();
    }

    private System.Collections.IEnumerator LockMembrane()
    {
        // Hands the lock to the egg animation, then swaps the prompt for the fun-facts page and
        // halts the timer flag and pulse.
        eggAnimationManager.LockMembrane();

        fertilizationPanelBobArrow.SetActive(false);

        fertilizationPanelQTEPage.SetActive(false);
        fertilizationPanelFunFactsPage.SetActive(true);

        fertilizationTimer.isRunning = false;
        fertilizationPanelPulseBackground.SetActive(false);
        subtitleController.StopMusicSource();
        triumphantAudioSource.Play();
        LabReport.Instance.AddWithTimeStamp("Player locked the egg, preventing polyspermy! Fertilization complete!");

        // The triumphant clip plays alone for seven seconds. Then the music returns, narration
        // advances and the return-to-birthing-room trigger is shown.
        yield return new WaitForSeconds(7f);
        subtitleController.PlayMusicSource();
        subtitleController.PlayNextSubtitle();
        backToBirthingRoomLocationHighlightTriggerParent.SetActive(true);
    }

    private void PulseFertilizationCanvasBackground()
    {
        float targetScale = 1.1f;
        float duration = 1f; // Total pulse time (up + down)
        int numberOfPulses = 8;

        // Each leg lasts half the duration, 0.5 s, scaling to 1.1 times the unit scale. The
        // ping-pong loop count of 16 comes from 8 pulses times 2 legs.
        LeanTween.scale(fertilizationPanelPulseBackground, Vector3.one * targetScale, duration / 2f)
            .setEase(LeanTweenType.easeInOutSine)
            .setLoopPingPong(numberOfPulses * 2); // ping-pong loops back and forth
    }

    private void CompleteUterus()
    {
        // Uses whichever oviduct point was last chosen correctly, or the left one if no correct
        // choice was made.
        StartCoroutine(TeleportToOviducts(currentOviductsTeleportPoint));
        LabReport.Instance.AddWithTimeStamp("Player completed the uterus section.");
    }

    /// <summary>
    /// Raised by the crypts portal's teleport callback. TeleportToUterus only swaps the active
    /// sections, respawn point and narration; this class does not move the player here.
    /// </summary>
    private void CompleteCrypts()
    {
        cryptsLocationHighlight.SetActive(false);
        
        foreach (ParticleSystem ps in cryptsSpermParticleSystems)
        {
            ps.Stop();
        }
        LabReport.Instance.AddWithTimeStamp("Player completed the crypts section.");
        TeleportToUterus(uterusTeleportPoint);
    }

    /// <summary>
    /// Runs after the crypts teleport. After one second it hides the cervix objects and drives
    /// blend shape 0 from weight 0 to 100 over 1.4 s.
    /// </summary>
    private System.Collections.IEnumerator CloseCervixAnimationCoroutine() 
    {
        yield return new WaitForSeconds(1);
        cervixObjectParent.SetActive(false);
        cervixOpenAudioSource.Play();
        int blendShapeIndex = 0;

        LeanTween.value(0f, 100, 1.4f)
            .setOnUpdate((float value) => {reproductiveSkinnedMeshRendererStageOne.SetBlendShapeWeight(blendShapeIndex, value);});
    }
    
    /// <summary>
    /// Drives blend shape 0 from 100 back to 0. TeleportToCrypts is called right after the tween
    /// starts, not when it ends. The tween finishes 2.4 s after the trigger and the teleport
    /// happens at 3 s, so the animation is complete before the player moves.
    /// </summary>
    private System.Collections.IEnumerator OpenCervixAnimationCoroutine() 
    {
        yield return new WaitForSeconds(1);
        cervixOpenAudioSource.Play();
        int blendShapeIndex = 0;

        LeanTween.value(100, 0f, 1.4f)
            .setOnUpdate((float value) => {reproductiveSkinnedMeshRendererStageOne.SetBlendShapeWeight(blendShapeIndex, value);});

        TeleportToCrypts();
    }

    private void TeleportToCrypts()
    {
        // The crypts geometry is activated before the delayed teleport, and the respawn point is
        // set right away, so a respawn during the delay already lands in the crypts.
        cryptsObjectParent.SetActive(true);
        StartCoroutine(TeleportPlayerCoroutine(2, cryptsTeleportPoint));
        locationManager.currentRespawnPos = cryptsTeleportPoint;
    }

    // Teleport delays for milestones 
    private System.Collections.IEnumerator TeleportPlayerCoroutine(int waitTimeInSeconds, Transform endTransform)
    {
        // With a wait of 2 the player moves at 2 s. At 4 s the crypts case starts the cervix
        // coroutine, whose own one-second wait puts its tween at 5 s, and the subtitle advances.
        yield return new WaitForSeconds(waitTimeInSeconds);
        LocalPlayerManager.GetInstance.ManualTeleportPlayer(endTransform.position, endTransform.rotation);

        yield return new WaitForSeconds(waitTimeInSeconds);

        // The teleport point is compared by reference, so only the crypts point triggers the
        // cervix animation.
        if(endTransform == cryptsTeleportPoint)
        {
            StartCoroutine(CloseCervixAnimationCoroutine());
        }

        subtitleController.PlayNextSubtitle();
    }

    private void TeleportToUterus(Transform endTransform)
    {
        cryptsObjectParent.SetActive(false);
        uterusObjectParent.SetActive(true);
        locationManager.currentRespawnPos = endTransform;
        subtitleController.PlayNextSubtitle();
    }

    private System.Collections.IEnumerator TeleportToOviducts(Transform endTransform)
    {
        // Stage-two geometry and the respawn point are set before the two-second wait, so both are
        // ready when the player arrives.
        reproductiveParentStageTwo.SetActive(true);
        locationManager.currentRespawnPos = endTransform;

        yield return new WaitForSeconds(2);
        oviductsObjectParent.SetActive(true);
        RenderSettings.fogDensity = section2FogDensity;
        LocalPlayerManager.GetInstance.ManualTeleportPlayer(endTransform.position, endTransform.rotation);

        
        // Reference comparison hides the cilia of the oviduct not taken. A transform that is
        // neither point hides neither set.
        if(endTransform == leftOviductsTeleportPoint)
        {
            rightCiliaStageTwo.SetActive(false);
        }
        else if(endTransform == rightOviductsTeleportPoint)
        {
            leftCiliaStageTwo.SetActive(false);
        }

        if (LocalPlayerManager.GetInstance && LocalPlayerManager.GetInstance.aHPlayer)
        {
            // Raises the player's step limit for the oviduct section. CheckPlayerEnterOvary later
            // lowers it to 45.
            LocalPlayerManager.GetInstance.aHPlayer.maxStepAngle = 75f;
        }

        uterusObjectParent.SetActive(false);
        // Stage-one geometry stays active two more seconds and until the end of that frame after
        // the uterus is hidden. It is then turned off and narration advances.
        yield return new WaitForSeconds(2);

        yield return new WaitForEndOfFrame();
        reproductiveParentStageOne.SetActive(false);
        subtitleController.PlayNextSubtitle();
    }

    private void CompleteEgg(Collider other)
    {
        // Hiding the trigger parent right after starting the coroutine keeps the return highlight
        // from being shown again.
        if (other.gameObject.CompareTag("Player"))
        {
            StartCoroutine(TeleportBackToBirthingRoom());
            backToBirthingRoomLocationHighlightTriggerParent.gameObject.SetActive(false);
        }
    }

    private System.Collections.IEnumerator TeleportBackToBirthingRoom()
    {
        // Music and the current subtitle stop before the location manager's teleport event is
        // raised, and the restart button appears at once. Fog and the stage-two geometry are
        // turned off only after ten seconds.
        subtitleController.StopMusicSource();
        subtitleController.StopCurrentSubtitle();
        locationManager.ActivateTeleportEvent(FertilizationTeleportTarget.BirthingRoom);
        restartButton.gameObject.SetActive(true);
        yield return new WaitForSeconds(10);
        RenderSettings.fog = false;
        reproductiveParentStageTwo.SetActive(false);
    }
}
