/*
 * Runs a bed-bath lesson as a numbered sequence of steps, 1 through 24, kept in state. Start
 * subscribes one handler to each trigger component's event and shows step 1. Each handler acts
 * only when state equals the step it completes: it writes a timestamped line to the lab report,
 * sets the next state and calls ChangeState. ChangeState plays the success sound and sets up the
 * scene for the new step: the prompt text, which body part's wash points are active, which blanket
 * and eye objects show, and the patient's pose. Events that arrive during any other step are
 * ignored, so steps can only be completed in order.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class BedBathLesson : MonoBehaviour
{
    [SerializeField] private SinkHapticsOld sinkHaptics; 
    [SerializeField] private PaperTowels_TriggerEvent paperTowelsTrigger;
    [SerializeField] private BathBasinWaterTrigger bathFilledTrigger;
    [SerializeField] private CheckSoap eyesWashedTrigger;
    /// <summary>
    /// Seven WashCheck references, one per body part, all feed the same two handlers. The handlers
    /// never inspect sender, so which body part an event counts for is decided by state alone.
    /// </summary>
    [SerializeField] private WashCheck washFaceCheck;
    [SerializeField] private WashCheck washLeftArmCheck;
    [SerializeField] private WashCheck washRightArmCheck;
    [SerializeField] private WashCheck washTorsoCheck;
    [SerializeField] private WashCheck washLeftLegCheck;
    [SerializeField] private WashCheck washRightLegCheck;
    [SerializeField] private WashCheck washBackCheck;
    [SerializeField] private HamperTrigger hamperTrigger;
    /// <summary>
    /// Receives the translated prompt for every step through VXRLTranslationHandler.
    /// </summary>
    [SerializeField] private TMPro.TextMeshProUGUI lessonText;
    [SerializeField] private AudioSource successAudioClip;

    /// <summary>
    /// Current step, 1 to 24. Each event handler moves it forward by exactly one, from the value it
    /// checks to that value plus one.
    /// </summary>
    private int state;
    private bool changeState;

    /// <summary>
    /// ChangeState toggles these eye, basin and blanket objects to show what the current step
    /// needs. The blanket variants are swapped one at a time as each limb is exposed.
    /// </summary>
    [SerializeField] private GameObject eyesClosed;
    [SerializeField] private GameObject eyesOpen;
    [SerializeField] private GameObject basin;
    [SerializeField] private GameObject blanketUnfolded;
    [SerializeField] private GameObject blanketShowTorso;
    [SerializeField] private GameObject blanketShowLeftArm;
    [SerializeField] private GameObject blanketShowRightArm;
    [SerializeField] private GameObject blanketShowLeftLeg;
    [SerializeField] private GameObject blanketShowRightLeg;

    [SerializeField] private GameObject patient;
    /// <summary>
    /// Pose the patient is moved to when step 21, washing the back, begins.
    /// </summary>
    [SerializeField] private Transform flippedTransform;
    [SerializeField] private Transform originalTransform;

    /// <summary>
    /// Invoked once, when the washcloth is disposed of after the back, right after step 24 is
    /// shown.
    /// </summary>
    public UnityEvent complete;

    /// <summary>
    /// Subscribes to every trigger before the first step is shown. state is set to 1 directly, not
    /// through a handler, so the first prompt appears without the success sound.
    /// </summary>
    void Start()
    {
        // Events
        sinkHaptics.onTriggerHandsWashed += SinkHaptics_OnTriggerHandsWashed;
        paperTowelsTrigger.onTriggerHandsDry += PaperTowels_onTriggerHandsDry;
        bathFilledTrigger.onTriggerBathFull += Bath_onTriggerBathFull;
        eyesWashedTrigger.onTriggerEyesWashed += Eyes_OnTriggerEyesWashed;
        washFaceCheck.onTriggerHasSoap += WashCheck_OnTriggerHasSoap;
        washFaceCheck.onTriggerHasNoSoap += WashCheck_OnTriggerHasNoSoap;
        washLeftArmCheck.onTriggerHasSoap += WashCheck_OnTriggerHasSoap;
        washLeftArmCheck.onTriggerHasNoSoap += WashCheck_OnTriggerHasNoSoap;
        washRightArmCheck.onTriggerHasSoap += WashCheck_OnTriggerHasSoap;
        washRightArmCheck.onTriggerHasNoSoap += WashCheck_OnTriggerHasNoSoap;
        washTorsoCheck.onTriggerHasSoap += WashCheck_OnTriggerHasSoap;
        washTorsoCheck.onTriggerHasNoSoap += WashCheck_OnTriggerHasNoSoap;
        washLeftLegCheck.onTriggerHasSoap += WashCheck_OnTriggerHasSoap;
        washLeftLegCheck.onTriggerHasNoSoap += WashCheck_OnTriggerHasNoSoap;
        washRightLegCheck.onTriggerHasSoap += WashCheck_OnTriggerHasSoap;
        washRightLegCheck.onTriggerHasNoSoap += WashCheck_OnTriggerHasNoSoap;
        washBackCheck.onTriggerHasSoap += WashCheck_OnTriggerHasSoap;
        washBackCheck.onTriggerHasNoSoap += WashCheck_OnTriggerHasNoSoap;
        hamperTrigger.onTriggerDisposeWashCloth += HamperTrigger_OnTriggerDisposeWashCloth;

        changeState = false;
        state = 1; // Start at state 1
        ChangeState();
    }

    void Update()
    {   
        if (changeState)
        {
            ChangeState();
        }
    }

    /// <summary>
    /// Script handles all the steps 
    /// </summary>
    private void ChangeState()
    {
        // Play audio clip after first state
        if (state > 1)
        {
            // Step 1 is entered from Start, so the sound marks each completed step but not the
            // opening prompt.
            successAudioClip.Play();
        }

        // Each case only sets up the step being entered; objects enabled for a step are switched
        // off by a later case. For example, entering step 10 disables the left arm's wash points
        // and the left-arm blanket that step 8 enabled. A state outside 1 to 24 matches no case
        // and changes nothing but the sound.
        switch(state)
        {
            // Sink handwash
            case 1:
                VXRLTranslationHandler.Translate(lessonText, "cysavo_healthsci_inst_bed_bath_2");
                break;

            // Paper Towel Hands Dry
            case 2:
                VXRLTranslationHandler.Translate(lessonText, "cysavo_healthsci_inst_bed_bath_3");
                break;

            // Filling the bath basin and making sure it's the right level
            case 3:
                // The basin appears only once the hands are washed and dried.
                basin.SetActive(true);
                VXRLTranslationHandler.Translate(lessonText, "cysavo_healthsci_inst_bed_bath_4");
                break;

            // Wash patients eyes using a washcloth
            case 4:
                // The eyes close and the eye trigger is switched on for this step. Step 5 switches
                // the trigger off again, and step 7 reopens the eyes.
                eyesClosed.SetActive(true);
                eyesOpen.SetActive(false);
                eyesWashedTrigger.gameObject.SetActive(true);
                VXRLTranslationHandler.Translate(lessonText, "cysavo_healthsci_inst_bed_bath_5");
                break; 

            // Wash patients face
            case 5:
                // From here the WashCheck events drive progress: soap events end wash steps and
                // no-soap events end drying steps.
                washFaceCheck.EnableWashPoints();
                eyesWashedTrigger.gameObject.SetActive(false);
                VXRLTranslationHandler.Translate(lessonText, "cysavo_healthsci_inst_bed_bath_6");
                break;

            // Dry Patients face with blanket
            case 6:
                // Every drying step reuses the prompt key ending in _7, and every disposal step
                // reuses the one ending in _8.
                VXRLTranslationHandler.Translate(lessonText, "cysavo_healthsci_inst_bed_bath_7");
                break;

            // Dispose of washcloth
            case 7:
                eyesClosed.SetActive(false);
                eyesOpen.SetActive(true);
                VXRLTranslationHandler.Translate(lessonText, "cysavo_healthsci_inst_bed_bath_8");
                break;

            // Wash left arm
            case 8:
                // The face's wash points stay on through drying and disposal (steps 6 and 7) and
                // are switched off only here.
                washFaceCheck.DisableWashPoints();
                washLeftArmCheck.EnableWashPoints();

                blanketUnfolded.SetActive(false);
                blanketShowLeftArm.SetActive(true);

                VXRLTranslationHandler.Translate(lessonText, "cysavo_healthsci_inst_bed_bath_9");
                break;

            // Dry left arm
            case 9:
                VXRLTranslationHandler.Translate(lessonText, "cysavo_healthsci_inst_bed_bath_7");
                break;

            // Wash right arm
            case 10:
                // Washing the right arm follows drying the left arm directly, with no disposal
                // step between them. The legs work the same way, going from step 17 to step 18.
                washLeftArmCheck.DisableWashPoints();
                washRightArmCheck.EnableWashPoints();

                blanketShowLeftArm.SetActive(false);
                blanketShowRightArm.SetActive(true);

                VXRLTranslationHandler.Translate(lessonText, "cysavo_healthsci_inst_bed_bath_10");
                break;

            // Dry right arm
            case 11:
                VXRLTranslationHandler.Translate(lessonText, "cysavo_healthsci_inst_bed_bath_7");
                break;

            // Dispose of washcloth
            case 12:
                VXRLTranslationHandler.Translate(lessonText, "cysavo_healthsci_inst_bed_bath_8");
                break;

            // Wash torso
            case 13:
                washRightArmCheck.DisableWashPoints();
                washTorsoCheck.EnableWashPoints();

                blanketShowRightArm.SetActive(false);
                blanketShowTorso.SetActive(true);

                VXRLTranslationHandler.Translate(lessonText, "cysavo_healthsci_inst_bed_bath_11");
                break;

            // Dry torso
            case 14:
                VXRLTranslationHandler.Translate(lessonText, "cysavo_healthsci_inst_bed_bath_7");
                break;

            // Dispose of washcloth
            case 15:
                VXRLTranslationHandler.Translate(lessonText, "cysavo_healthsci_inst_bed_bath_8");
                break;

            // Wash left leg
            case 16:
                washTorsoCheck.DisableWashPoints();
                washLeftLegCheck.EnableWashPoints();

                blanketShowTorso.SetActive(false);
                blanketShowLeftLeg.SetActive(true);

                VXRLTranslationHandler.Translate(lessonText, "cysavo_healthsci_inst_bed_bath_12");
                break;

            // Dry left leg
            case 17:
                VXRLTranslationHandler.Translate(lessonText, "cysavo_healthsci_inst_bed_bath_7");
                break; 

            // Wash right leg
            case 18:
                washLeftLegCheck.DisableWashPoints();
                // Steps 16 to 20 follow the same pattern as the arms: a single disposal step comes
                // after both legs are done.
                washRightLegCheck.EnableWashPoints();

                blanketShowLeftLeg.SetActive(false);
                blanketShowRightLeg.SetActive(true);

                VXRLTranslationHandler.Translate(lessonText, "cysavo_healthsci_inst_bed_bath_13");
                break;

            // Dry right leg
            case 19:
                VXRLTranslationHandler.Translate(lessonText, "cysavo_healthsci_inst_bed_bath_7");
                break;

            // Dispose of washcloth
            case 20: 
                VXRLTranslationHandler.Translate(lessonText, "cysavo_healthsci_inst_bed_bath_8");
                break;

            // Wash back
            case 21:
                // The right-leg blanket is replaced by the torso view, which is reused here for
                // the back.
                blanketShowRightLeg.SetActive(false);
                washRightLegCheck.DisableWashPoints();
                washBackCheck.EnableWashPoints();

                blanketShowTorso.SetActive(true);

                // Copies the world position and rotation of flippedTransform onto the patient, so
                // the back faces the student for washing.
                patient.transform.position = flippedTransform.position; // Flip patient around
                patient.transform.rotation = flippedTransform.rotation;

                VXRLTranslationHandler.Translate(lessonText, "cysavo_healthsci_inst_bed_bath_14");
                break;

            // Dry back
            case 22:
                VXRLTranslationHandler.Translate(lessonText, "cysavo_healthsci_inst_bed_bath_7");
                break;

            // Dispose of washcloth
            case 23:
                VXRLTranslationHandler.Translate(lessonText, "cysavo_healthsci_inst_bed_bath_8");
                break;

            // Finished
            case 24:
                // The final step only changes the text. complete is raised by the hamper handler
                // after this call returns.
                VXRLTranslationHandler.Translate(lessonText, "cysavo_healthsci_lesson_complete_generic");
                
                break;
        }
    }

    // EVENTS

    // 1. State 1, handwash
    private void SinkHaptics_OnTriggerHandsWashed(object sender, EventArgs e)
    {
        // Step 1 ends when the sink reports washed hands; this event is ignored at any other step.
        if (state == 1)
        {
            // LabReport is reached through its shared Instance. Each completed step appends one
            // timestamped line to it.
            LabReport.Instance.AddWithTimeStamp("Student successfully washed their hands");

            state = 2;
            ChangeState();
        }  
    }

    // 2. State 2, Paper Towel hands dry 
    private void PaperTowels_onTriggerHandsDry(object sender, EventArgs e)
    {
        // Step 2 ends on the paper-towel event. Drying before washing logs nothing, because state
        // is still 1 at that point.
        if (state == 2)
        {
            LabReport.Instance.AddWithTimeStamp("Student successfully dried their hands");

            state = 3;
            ChangeState();
        }
    }

    // 3. State 3, fill bath basin
    private void Bath_onTriggerBathFull(object sender, EventArgs e)
    {
        // Next state filling bath basin
        if (state == 3)
        {
            LabReport.Instance.AddWithTimeStamp("Student successfully filled the bath basin");

            state = 4;
            ChangeState();
        }
    }

    // 4. State 4, wash eyes
    private void Eyes_OnTriggerEyesWashed(object sender, EventArgs e)
    {
        // Step 4 ends on the eye trigger, which step 4 switches on and step 5 switches off.
        if (state == 4)
        {
            LabReport.Instance.AddWithTimeStamp("Student successfully washed the patient's eyes");

            state = 5;
            ChangeState();
        }
    }

    // 5. State 5-23, wash and dry patient
    private void WashCheck_OnTriggerHasSoap(object sender, EventArgs e)
    {
        // Wash face
        if (state == 5)
        {
            // A soap event from any WashCheck moves a wash step (5, 8, 10, 13, 16, 18, 21) to its
            // drying step. At any other state, including the drying steps, it does nothing.
            LabReport.Instance.AddWithTimeStamp("Student successfully applied soap to the patient's face");
            
            state = 6;
            ChangeState();
        } 
        // Wash left arm
        else if (state == 8)
        {
            LabReport.Instance.AddWithTimeStamp("Student successfully applied soap to the patient's left arm");
            
            state = 9;
            ChangeState();
        }
        // Wash right arm
        else if (state == 10)
        {
            LabReport.Instance.AddWithTimeStamp("Student successfully applied soap to the patient's right arm");

            state = 11;
            ChangeState();
        }
        // Wash Torso
        else if (state == 13)
        {
            LabReport.Instance.AddWithTimeStamp("Student successfully applied soap to the patient's torso");

            state = 14;
            ChangeState();
        }
        // Wash left leg
        else if (state == 16)
        {
            LabReport.Instance.AddWithTimeStamp("Student successfully applied soap to the patient's left leg");

            state = 17;
            ChangeState();
        }
        // Wash right leg
        else if (state == 18)
        {
            LabReport.Instance.AddWithTimeStamp("Student successfully applied soap to the patient's right leg");

            state = 19;
            ChangeState();
        }
        // Wash back
        else if (state == 21)
        {
            LabReport.Instance.AddWithTimeStamp("Student successfully applied soap to the patient's back");

            state = 22;
            ChangeState();
        }
    }

    /// <summary>
    /// Mirrors the soap handler: a no-soap event ends a drying step (6, 9, 11, 14, 17, 19, 22).
    /// Example: at state 9, a no-soap event logs the left arm as washed and sets state 10, and
    /// ChangeState moves the wash points and blanket to the right arm.
    /// </summary>
    private void WashCheck_OnTriggerHasNoSoap(object sender, EventArgs e)
    {
        // Dry face
        if (state == 6)
        {
            LabReport.Instance.AddWithTimeStamp("Student successfully washed the patient's face");

            state = 7;
            ChangeState();
        } 
        // Dry left arm 
        else if (state == 9)
        {
            LabReport.Instance.AddWithTimeStamp("Student successfully washed the patient's left arm");

            state = 10;
            ChangeState();
        }
        // Dry right arm
        else if (state == 11)
        {
            LabReport.Instance.AddWithTimeStamp("Student successfully washed the patient's right arm");
            
            state = 12;
            ChangeState();
        }
        // Dry torso 
        else if (state == 14)
        {
            LabReport.Instance.AddWithTimeStamp("Student successfully washed the patient's torso");
            
            state = 15;
            ChangeState();
        }
        // Dry left leg
        else if (state == 17)
        {
            LabReport.Instance.AddWithTimeStamp("Student successfully washed the patient's left leg");
            
            state = 18;
            ChangeState();
        }
        // Dry right leg
        else if (state == 19)
        {
            LabReport.Instance.AddWithTimeStamp("Student successfully washed the patient's right leg");

            state = 20;
            ChangeState();
        }
        // Dry back
        else if (state == 22)
        {
            LabReport.Instance.AddWithTimeStamp("Student successfully washed the patient's back");
            
            state = 23;
            ChangeState();
        }
    }

    // 7, 12, 15, 20, 23 DISPOSE OF WASHCLOTH
    private void HamperTrigger_OnTriggerDisposeWashCloth(object sender, EventArgs e)
    {
        // These checks are separate ifs, not else-ifs, yet one event advances only one step. That
        // holds because no target state (8, 13, 16, 21, 24) equals a state tested further down.
        if (state == 7)
        {
            LabReport.Instance.AddWithTimeStamp("Student successfully disposed of the wash cloth");
            
            state = 8;
            ChangeState();
        }
        if (state == 12)
        {
            LabReport.Instance.AddWithTimeStamp("Student successfully disposed of the wash cloth");
            
            state = 13;
            ChangeState();
        }
        if (state == 15)
        {
            LabReport.Instance.AddWithTimeStamp("Student successfully disposed of the wash cloth");
            
            state = 16;
            ChangeState();
        }
        if (state == 20)
        {
            LabReport.Instance.AddWithTimeStamp("Student successfully disposed of the wash cloth");
            
            state = 21;
            ChangeState();
        }
        if (state == 23)
        {
            LabReport.Instance.AddWithTimeStamp("Student successfully disposed of the wash cloth");
            
            state = 24;
            ChangeState();

            // Raised only on the final disposal, after step 24's text and sound have been applied.
            complete?.Invoke();
        }
    }
}
