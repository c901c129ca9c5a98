/*
 * Runs the welding lessons. SetLesson sets the step index to -1 and calls NextStep, which moves
 * through the lesson's steps: it shows the metal pieces a step lists, hides the others, seeds slag
 * points and moves the cables and clamp for the step's tool. Weld results come back through
 * CheckIfCorrect, which either moves on through Correct or calls TryAgain to make the main piece
 * despawn and respawn. The text panels show either a PPE or hood warning or the lesson
 * instructions, depending on ppeText and maskText; AddPPE, CompletePPE and the mask's open and
 * close events change those flags. Claiming the workstation hooks the local player's mask, scaling
 * slider and gun grab events.
 */
using Autohand;
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using SELSABEX.Subtitles;
using BrabeMex.Misc;

public class WeldingWorkstation : MonoBehaviour
{
    //This object is in charge of setting the welding lesson up. It determines which parts should be active based on each step's requirements
    public bool demo;

    /// <summary>
    /// IndicatorName is matched against each step's stepStartIndicator; SetAsMain makes the piece
    /// the step's main object; fancyDisable hides it with the shrinking SetWeldDisabled animation
    /// instead of deactivating it at once.
    /// </summary>
    [Serializable]
    public sealed class WeldIndicator
    {
        public string IndicatorName;
        public WeldMetal MetalObject;
        public bool SetAsMain;
        public bool fancyDisable;
    }

    //this function is called every time the lesson progresses to the next step
    //if the lesson is -1, then it loops through and despawns all the objects it possibly can
    public void NextStep()
    {
        // A lesson index of -1 means no lesson is selected; in that case the else branch only
        // hides the pieces.
        if (_lessonIndex > -1)
        {
            // In demo mode the text is refreshed and nothing else happens: the step index, pieces
            // and cables stay as they are.
            if (demo)
            {
                HintText();
                return;
            }

            // The step just finished is reported before the index moves. On the first call from
            // SetLesson, _stepIndex is -1, CurrentStep is null and nothing is reported.
            if (CurrentStep != null && !string.IsNullOrEmpty(CurrentStep.labReportOnSuccess))
            {
                labReport.AddToReport(CurrentStep.labReportOnSuccess);
            }

            _stepIndex++;

            // Example: with 3 steps, finishing the step at index 2 raises _stepIndex to 3, which
            // is greater than 2, so the lesson ends. FinishLesson calls SetLesson(-1), which runs
            // NextStep again and so sets the cables and text itself.
            if (_stepIndex > CurrentLesson.steps.Length - 1)
            {
                if (CurrentLesson.objectiveIndex >= 0)
                {
                    labReport.CompleteObjective(CurrentLesson.objectiveIndex);
                }

                FinishLesson();
                return;
            }

            // onStep fires for each move to a later step, but not when a lesson's first step is
            // entered.
            if (_stepIndex > 0)
            {
                onStep.Invoke();
            }

            // Every indicator is either named by the new step and shown, or already active and
            // hidden.
            foreach (WeldIndicator weld in weldIndicators)
            {
                if (CurrentStep.stepStartIndicator.Contains(weld.IndicatorName))
                {
                    if (weld.SetAsMain)
                    {
                        // If more than one listed indicator has SetAsMain, the last one in the
                        // array becomes the main object.
                        _currentObject = weld.MetalObject;
                        _currentObject.StartAndEndReset();
                    }
                    // Activating the piece triggers WeldMetal.OnEnable, so newly shown pieces play
                    // the respawn animation.
                    if (!weld.MetalObject.gameObject.activeSelf)
                    {
                        weld.MetalObject.gameObject.SetActive(true);
                    }
                    weld.MetalObject.Reset();
                }
                else if (weld.MetalObject.gameObject.activeSelf)
                {
                    if (weld.fancyDisable)
                    {
                        weld.MetalObject.SetWeldDisabled();
                    }
                    else
                    {
                        weld.MetalObject.gameObject.SetActive(false);
                    }
                }
            }

            // A step with no slag removes any slag points the main piece still holds from earlier
            // steps.
            if (_currentObject && CurrentStep.slagNum == 0)
            {
                WeldableObject wObj = _currentObject.GetComponent<WeldableObject>();
                if (wObj)
                {
                    wObj.SlagPoints.Clear();
                }
            }

            // Each slag point is a random spot in the axis-aligned box between points[0] and
            // points[1] in the piece's local space. Example: points (0,0,0) and (0.2,0,0.1) give x
            // between 0 and 0.2, y equal to 0 and z between 0 and 0.1.
            if (_currentObject && CurrentStep.slagNum > 0 && CurrentStep.points.Length >= 2)
            {
                WeldableObject wObj = _currentObject.GetComponent<WeldableObject>();
                if (wObj)
                {
                    for (int i = 0; i < CurrentStep.slagNum; i++)
                    {
                        float randX = UnityEngine.Random.Range(CurrentStep.points[0].x, CurrentStep.points[1].x);
                        float randY = UnityEngine.Random.Range(CurrentStep.points[0].y, CurrentStep.points[1].y);
                        float randZ = UnityEngine.Random.Range(CurrentStep.points[0].z, CurrentStep.points[1].z);
                        wObj.AddSlag(new Vector3(randX, randY, randZ));
                    }
                }
            }

            // Weld nodes are cleared again here, which also covers a main piece that carried over
            // from an earlier step.
            if (_currentObject)
            {
                _currentObject.StartAndEndReset();
            }
        }
        else
        {
            foreach (WeldIndicator weld in weldIndicators)
            {
                if (weld.MetalObject.gameObject.activeSelf)
                {
                    if (weld.fancyDisable)
                    {
                        weld.MetalObject.SetWeldDisabled();
                    }
                    else
                    {
                        weld.MetalObject.gameObject.SetActive(false);
                    }
                }
            }
        }
        // Reached from both branches, but not from the demo return or the lesson-finish return;
        // those paths refresh the text themselves.
        SetCables();
        HintText();
    }

    [SerializeField]
    private TextMeshProUGUI instructionsText;
    [SerializeField]
    private TextMeshProUGUI mainText;
    [SerializeField]
    private TextMeshProUGUI tryAgainText;
    [SerializeField]
    private TextMeshProUGUI warningText;
    /// <summary>
    /// CurrentLesson is null while no lesson is selected. CurrentStep is also null right after
    /// SetLesson, before NextStep moves _stepIndex up from -1.
    /// </summary>
    public WeldingLesson CurrentLesson => _lessonIndex > -1 ? lessons[_lessonIndex] : null;
    public WeldingLesson.WeldingStep CurrentStep => _lessonIndex > -1 && _stepIndex > -1 ? CurrentLesson.steps[_stepIndex] : null;
    [SerializeField]
    private WeldIndicator[] weldIndicators; //all objects that can be interactable during the game
    [SerializeField]
    private WeldingLesson[] lessons; //all lessons available to do
    [SerializeField]
    private Grabbable[] guns; //all grabbables of the welding tools
    [SerializeField]
    private WeldMachine machine; //the welding machine
    [SerializeField]
    private WeldO2Tank tank; //the oxygen tank for the cutting torch
    [SerializeField]
    private Slider slider; //the scaling slider
    [SerializeField]
    private WorkstationScalar[] scalars; //the actual objects that are scaled
    [SerializeField]
    private TextMeshProUGUI claimText;
    [Serializable]
    public sealed class WorkstationScalar
    {
        public Transform obj;
        public Transform most;
        public Transform least;
    }

    [SerializeField]
    private LabReportEventUtility labReport;

    public ParticleSystem markers; //the visual markers that show up when a welding marker is being placed
    public ParticleSystem slagSystem; //the visual solid chunks that act as slag during metal joining
    public LineRenderer path; //the line that renders while welding is occurring

    /// <summary>
    /// The number of PPE items AddPPE must count before the PPE warning clears.
    /// </summary>
    [SerializeField]
    private int _maxPPE = 10;
    private HashSet<Weld> gunWeldComponents;
    private int _lessonIndex;
    private int _stepIndex;

    private PropertyManager _propertyManager;
    private PropertyBarrier _propertyBarrier;

    private Player _player;
    [SerializeField]
    private WeldMaskSnap _playerMask;

    private WeldMetal _currentObject;

    private Camera cachedCamera;

    private void Start()
    {
        cachedCamera = Camera.main;

        // The Weld components are collected once so that SetCables can look up guns by their tool.
        gunWeldComponents = new HashSet<Weld>();
        foreach (Grabbable gun in guns)
        {
            if (gun.TryGetComponent(out Weld gunWeld))
            {
                gunWeldComponents.Add(gunWeld);
            }
        }

        // maskText and ppeText still hold their default false values here, so this first text
        // refresh shows the instructions. The lines below then switch on the PPE warning.
        SetLesson(-1);

        _propertyManager = GetComponent<PropertyManager>();
        _propertyBarrier = GetComponent<PropertyBarrier>();
        maskText = true;
        ppeText = true;
        HintText();

        AsyncStart();
    }

    //this is called when a player has finished welding a particular portion of a step's progress
    //it checks every goal to see if every listed requirement is filled for each one, and if so it progresses the lesson to the next step
    public void CheckIfCorrect(WeldingLesson.Goal goal)
    {
        // The shared weld visuals are cleared on every report, even when it is then ignored for
        // having the wrong goal.
        path.positionCount = 1;
        markers.Clear();
        slagSystem.gameObject.SetActive(false);

        // A report for a different goal type is ignored, and the step does not move.
        if (CurrentStep.goal != goal)
        {
            return;
        }

        bool passed;
        switch (goal)
        {
            case WeldingLesson.Goal.Line:
                // A Line step needs the main piece to be a WeldableObject; otherwise the cast
                // throws InvalidCastException.
                WeldableObject weldable = (WeldableObject)_currentObject;
                if (CurrentStep.points.Length >= 2)
                {
                    // The marks are stored in the piece's local space and converted to world
                    // space. The weld passes this check if its start and end nodes are each within
                    // 0.1 units of a mark, welded in either direction.
                    Vector3 sP = weldable.transform.TransformPoint(CurrentStep.points[0]);
                    Vector3 eP = weldable.transform.TransformPoint(CurrentStep.points[1]);
                    if (!((Vector3.Distance(weldable.StartNode.Position, sP) < .1f && Vector3.Distance(weldable.EndNode.Position, eP) < .1f) ||
                        (Vector3.Distance(weldable.StartNode.Position, eP) < .1f && Vector3.Distance(weldable.EndNode.Position, sP) < .1f)))
                    {
                        TryAgain("cysavo_welding_tryagain_follow_marks");
                        passed = false;
                        break;
                    }
                }
                
                float pathLength = 0;
                bool speedConsistency = true;
                // Adds up the distances between consecutive inter-nodes and checks that each time
                // gap is over 0.55 s, skipping the last gap. Example: with four nodes timed 0,
                // 0.6, 1.2 and 1.5, the gaps at i=1 and i=2 are 0.6 and pass, and i=3 is not
                // checked. Fewer than three nodes means no gap is checked. Once a gap fails, the
                // result stays false.
                for (int i = 1; i < weldable.InterNodes.Count; i++)
                {
                    pathLength += Vector3.Distance(weldable.InterNodes[i - 1], weldable.InterNodes[i]);
                    if (speedConsistency && i < weldable.InterNodes.Count - 1)
                    {
                        speedConsistency = weldable.InterNodeTime[i] - weldable.InterNodeTime[i - 1] > .55f;
                    }
                }

                float straightLine = Vector3.Distance(weldable.StartNode.Position, weldable.EndNode.Position);
                // Example: a straight distance of 0.300 and a path of 0.303 differ by 0.003 and
                // pass; a path of 0.305 fails.
                bool straightLineLength = Mathf.Abs(pathLength - straightLine) < .004f;
                // Straightness is checked before speed, so only one failure reason is shown.
                // ignoreStraightness skips that check.
                if (!CurrentStep.ignoreStraightness && !straightLineLength)
                {
                    TryAgain("cysavo_welding_tryagain_straight");
                    passed = false;
                }
                else if (!speedConsistency)
                {
                    TryAgain("cysavo_welding_tryagain_speed");
                    passed = false;
                }
                else
                {
                    passed = true;
                }

                break;
            case WeldingLesson.Goal.Point:
                // A Point step passes on any report that matches its goal.
                passed = true;
                break;
            default:
                passed = false;
                break;
        }

        if (passed)
        {
            Correct();
        }
    }

    //called every time the student has met or otherwise completed a step
    private void Correct()
    {
        // A step that ends with a cut swaps flat_object for cut_flat_object and does not move on,
        // so the same step stays current. First throws InvalidOperationException if either name is
        // missing.
        if (CurrentStep.stepEndIndicator.Contains("cut_flat_object"))
        {
            weldIndicators.First(x => x.IndicatorName.Equals("flat_object")).MetalObject.gameObject.SetActive(false);
            weldIndicators.First(x => x.IndicatorName.Equals("cut_flat_object")).MetalObject.gameObject.SetActive(true);
            return;
        }

        NextStep();
    }

    //called when a student has progressed through all steps in a lesson
    private void FinishLesson()
    {
        // Active pieces are hidden the same way as in NextStep's no-lesson branch.
        foreach (WeldIndicator weld in weldIndicators)
        {
            if (weld.MetalObject.gameObject.activeSelf)
            {
                if (weld.fancyDisable)
                {
                    weld.MetalObject.SetWeldDisabled();
                }
                else
                {
                    weld.MetalObject.gameObject.SetActive(false);
                }
            }
        }
        SetLesson(-1);
        // onFinish fires after the reset, so its listeners already see no selected lesson.
        onFinish.Invoke();
    }

    public UnityEvent onStep;
    public UnityEvent onFinish;
    public UnityEvent ppeComplete;

    //connects the cables to the tool the current step uses
    private void SetCables()
    {
        bool activate = false;
        if (_lessonIndex > -1)
        {
            // Only guns whose tool matches the current step are wired. If several match, the last
            // one enumerated keeps the connection.
            foreach (Weld w in gunWeldComponents.Where(w => w.GetTool() == CurrentStep.tool))
            {
                // The cutting torch takes the tank cables and frees the clamp. Every other tool
                // takes the machine's gun cable and clamps to the table.
                if (CurrentStep.tool == Weld.Tool.Cutter)
                {
                    machine.ConnectCable(null);
                    tank.ConnectCables(w);
                    machine.UnclampFromTable();
                }
                else
                {
                    machine.ConnectCable(w);
                    tank.ConnectCables(null);
                    machine.ClampToTable();
                }
                activate = true;
            }
        }

        // When no lesson is selected, or no gun carries the step's tool, all cables are folded
        // back and the clamp is released.
        if (!activate)
        {
            machine.UnclampFromTable();
            machine.ConnectCable(null);
            tank.ConnectCables(null);
        }
    }

    public void SetParticles()
    {
        // Skips the markers when no lesson is selected.
        if (CurrentLesson)
        {
            ParticleSystem.Particle[] particles = new ParticleSystem.Particle[CurrentStep.points.Length];
            for (int i = 0; i < CurrentStep.points.Length; i++)
            {
                Color c = Color.red;
                // Only Line and Point steps fill the array; for other goals the entries stay
                // default. On Point steps a mark turns green once CheckForWeldPoint reports it as
                // welded.
                if (CurrentStep.goal == WeldingLesson.Goal.Line || CurrentStep.goal == WeldingLesson.Goal.Point)
                {
                    if (CurrentStep.goal == WeldingLesson.Goal.Point)
                    {
                        c = _currentObject.CheckForWeldPoint(i) ? Color.green : Color.red;
                    }

                    Vector3 point = CurrentStep.points[i];
                    // The point is taken from the main piece's local space into this workstation's
                    // local space, which is the space the particle positions are given in.
                    Vector3 localPoint = transform.InverseTransformPoint(_currentObject.transform.TransformPoint(point));
                    // Infinite lifetimes keep the markers in place until markers.Clear runs, for
                    // example in CheckIfCorrect.
                    particles[i] = new ParticleSystem.Particle
                    {
                        startLifetime = Mathf.Infinity,
                        remainingLifetime = Mathf.Infinity,
                        startColor = c,
                        startSize = .04f,
                        position = localPoint
                    };
                }
            }
            markers.Play();
            markers.SetParticles(particles);
        }
    }

    public void SlagParticles()
    {
        if (!_currentObject)
        {
            return;
        }

        WeldableObject wObj = _currentObject.GetComponent<WeldableObject>();
        if (!wObj)
        {
            return;
        }

        // One slag particle is drawn for each slag point, converted the same way as the markers
        // and half their size.
        ParticleSystem.Particle[] particles = new ParticleSystem.Particle[wObj.SlagPoints.Count];
        for (int i = 0; i < wObj.SlagPoints.Count; i++)
        {
            Vector3 point = wObj.SlagPoints[i];
            Vector3 localPoint = transform.InverseTransformPoint(_currentObject.transform.TransformPoint(point));
            particles[i] = new ParticleSystem.Particle
            {
                startLifetime = Mathf.Infinity,
                remainingLifetime = Mathf.Infinity,
                startSize = .02f,
                position = localPoint
            };
        }
        slagSystem.Play();
        slagSystem.SetParticles(particles);
        slagSystem.gameObject.SetActive(true);
    }

    //used to select a lesson
    public void SetLesson(int index)
    {
        // The step index is set to -1 so that NextStep's increment lands on step 0.
        _lessonIndex = index;
        _stepIndex = -1;
        NextStep();
    }

    //retries the current step
    //called when a greater than acceptable error is recorded in the lesson
    public void TryAgain(string reasonKey)
    {
        HintText(reasonKey);
        // The main piece shrinks and then regrows, and its weld nodes are cleared when it is back.
        _currentObject.Retry();
    }

    [SerializeField]
    private int _numPPE;
    /// <summary>
    /// maskText is true while the hood is open; ppeText is true until CompletePPE runs. Start sets
    /// both to true.
    /// </summary>
    private bool maskText, ppeText;

    //sets instruction text
    private void HintText(string failReasonKey)
    {
        // The instructions are shown only when both warnings are off. The PPE warning takes
        // priority over the hood warning.
        if (!maskText && !ppeText)
        {
            warningText.enabled = false;
            instructionsText.enabled = true;
            mainText.enabled = true;
            tryAgainText.enabled = true;
        }
        else
        {
            if (ppeText)
            {
                VXRLTranslationHandler.Translate(warningText, "cysavo_welding_ppe_dress");
            }
            else if (maskText)
            {
                VXRLTranslationHandler.Translate(warningText, "cysavo_welding_hood_warning");
            }

            warningText.enabled = true;
            instructionsText.enabled = false;
            mainText.enabled = false;
            tryAgainText.enabled = false;
        }

        // The instruction texts are updated even while they are hidden, so they are current when
        // the warnings clear.
        GetInstructionText();
        if (demo)
        {
            mainText.text = "<size=0.115>This is just a demo.\n<size=0.03>\n<size=0.09>Only Personal Protective Equipment is available on this demo</size></size></size>";
        }
        else if (_lessonIndex > -1)
        {
            VXRLTranslationHandler.Translate(mainText, CurrentStep.translationKey);
        }
        else
        {
            VXRLTranslationHandler.Translate(mainText, "cysavo_welding_select_lesson");
        }

        // A failure reason is shown only during a lesson; an empty key clears the text.
        if (_lessonIndex <= -1 || string.IsNullOrEmpty(failReasonKey))
        {
            VXRLTranslationHandler.Clear(tryAgainText);
        }
        else
        {
            VXRLTranslationHandler.Translate(tryAgainText, failReasonKey);
        }
    }

    private void GetInstructionText()
    {
        // Only lesson indices 0 to 2 have title keys; demo mode and any other index give an empty
        // key.
        string key = _lessonIndex switch
        {
            0 => demo ? "" : "cysavo_welding_title_oxy",
            1 => demo ? "" : "cysavo_welding_title_mig",
            2 => demo ? "" : "cysavo_welding_title_tig",
            _ => "",
        };
        VXRLTranslationHandler.Translate(instructionsText, key);
    }

    public void HintText()
    {
        HintText("");
    }

    public void ReleaseGun(Hand h, Grabbable g)
    {
        // While either warning is active, a grabbed gun is at once released from the hands, so
        // welding is blocked until PPE is complete and the hood is down.
        if (!maskText && !ppeText)
        {
            return;
        }

        g.HandsRelease();
    }

    public void OnMaskOpen()
    {
        maskText = true;
        Debug.Log("OPEN MASK");
        HintText();
    }

    public void OnMaskClose()
    {
        maskText = false;
        Debug.Log("CLOSE MASK");
        HintText();
    }

    public void AddPPE()
    {
        // The count can pass _maxPPE here; CompletePPE then sets it back to exactly _maxPPE.
        _numPPE++;
        if (_numPPE >= _maxPPE)
        {
            CompletePPE();
        }
    }

    public void CompletePPE()
    {
        _numPPE = _maxPPE;
        ppeText = false;
        // Activating the mask's parent makes the mask appear, which runs WeldMaskSnap.OnEnable.
        _playerMask.transform.parent.gameObject.SetActive(true);
        // The same angle test as WeldMaskSnap.Snap: x is cut to an int, 360 is subtracted and the
        // remainder by -360 below -45 counts as open. Example: 270 gives -90, which is open; 350
        // gives -10, which is closed. Either event reaches OnMaskOpen or OnMaskClose through the
        // listeners, which updates maskText.
        if (!((((int)_playerMask.transform.localEulerAngles.x - 360) % -360) < -45))
        {
            _playerMask.onClose.Invoke();
        }
        else
        {
            _playerMask.onOpen.Invoke();
        }
        ppeComplete.Invoke();
    }

    public void RemovePPE()
    {
        // Only the count changes; ppeText stays as CompletePPE left it.
        _numPPE--;
    }


    public void SetClaimedPlayerLocal()
    {
        SetClaimedPlayer(PhotonNetwork.LocalPlayer);
    }

    private void AsyncStart()
    {
        // The claim panel is the grandparent of claimText and is hidden here.
        claimText.transform.parent.parent.gameObject.SetActive(false);
        if (_playerMask == null)
        {
            // If no mask was assigned, a child named WeldingMask under the main camera is searched
            // for a WeldMaskSnap.
            _playerMask = cachedCamera.transform.Find("WeldingMask").GetComponentInChildren<WeldMaskSnap>();
        }
        _playerMask.onOpen.AddListener(OnMaskOpen);
        _playerMask.onClose.AddListener(OnMaskClose);
        // A near clip plane of 0.01 lets geometry this close to the camera render.
        cachedCamera.nearClipPlane = .01f;
        slider.transform.parent.gameObject.SetActive(true);
        foreach (Grabbable g in guns)
        {
            g.onGrab.AddListener(ReleaseGun);
        }
    }

    public void SetClaimedPlayer(Player player)
    {
        // The first claim wins; later claims are ignored until RemoveClaimedPlayer clears _player.
        if (_player == null)
        {
            if (claimText)
            {
                Button butt = claimText.GetComponentInParent<Button>();
                if (butt)
                {
                    butt.interactable = false;
                    // The claim button is disabled and the text marked as taken on every client
                    // that receives the claim.
                    claimText.text = "<color=#FF5A5A>This workstation has\nalready been claimed</color>";
                }
            }
            _player = player;
            // Only the claiming player's client hooks the mask, shows the slider and enforces the
            // gun release.
            if (_player.IsLocal)
            {
                claimText.transform.parent.parent.gameObject.SetActive(false);
                if (_playerMask == null)
                {
                    _playerMask = cachedCamera.transform.Find("WeldingMask").GetComponentInChildren<WeldMaskSnap>();
                }
                _playerMask.onOpen.AddListener(OnMaskOpen);
                _playerMask.onClose.AddListener(OnMaskClose);
                cachedCamera.nearClipPlane = .01f;
                slider.transform.parent.gameObject.SetActive(true);
                foreach (Grabbable g in guns)
                {
                    g.onGrab.AddListener(ReleaseGun);
                }
            }
        }
    }

    public void RemoveClaimedPlayer(Player player)
    {
        // Only the current claimant can be removed. The claim button is re-enabled, and the
        // claimant's own client unhooks its listeners.
        if (_player == player)
        {
            claimText.transform.parent.parent.gameObject.SetActive(true);
            claimText.GetComponentInParent<Button>().interactable = true;
            claimText.text = "<color=#AEDCCD>Press here to claim\nthis workstation.</color>";
            _player = null;
            if (player.IsLocal)
            {
                _playerMask.onOpen.RemoveListener(OnMaskOpen);
                _playerMask.onClose.RemoveListener(OnMaskClose);
                _playerMask = null;
                slider.transform.parent.gameObject.SetActive(false);
                foreach (Grabbable g in guns)
                {
                    g.onGrab.RemoveListener(ReleaseGun);
                }
            }
        }
    }

    public void ResetButton()
    {
        // The lesson is cleared first. Then every interactable is released from hands and returned
        // to its reset transform and kinematic state, and items tagged stick_weld get their
        // electrode refilled.
        SetLesson(-1);
        foreach (GrabbableNetworkController GNC in _propertyBarrier.Interactables)
        {
            GNC.GetGrabbable.HandsRelease();
            GNC.ResetObjectTransform();
            GNC.ResetObjectKinematic();
            if (GNC.gameObject.IsTaggedAs("stick_weld"))
            {
                GNC.GetComponent<Weld>().RefillElectrode();
            }
        }
    }

    public void Scale(float val)
    {
        foreach (WorkstationScalar ws in scalars)
        {
            // A val of 0 gives the most pose and 1 gives the least pose; Vector3.Lerp clamps val,
            // and 0.5 lands halfway.
            ws.obj.localPosition = Vector3.Lerp(ws.most.localPosition, ws.least.localPosition, val);
            ws.obj.localEulerAngles = Vector3.Lerp(ws.most.localEulerAngles, ws.least.localEulerAngles, val);
            ws.obj.localScale = Vector3.Lerp(ws.most.localScale, ws.least.localScale, val);
        }
        // Markers, slag and cables are positioned from the objects that were just moved, so they
        // are rebuilt after every scale change.
        SetParticles();
        SlagParticles();
        SetCables();
    }
}
