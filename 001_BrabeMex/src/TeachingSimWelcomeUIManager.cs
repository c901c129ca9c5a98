/*
 * Runs the teaching simulation from setup to the final analysis. Setup moves from prefix to
 * surname (keyboard plus confirm subpage) to grade to subject. Each step stores its choice on
 * PlayerTeacherPropertiesManager and completes a module objective. Choosing a subject opens the
 * tutorial phase, types the class title onto the whiteboard and allows a practice conversation
 * with a test avatar. The lecture and worksheet begin buttons both start the same countdown. Its
 * finish handler is swapped after the first run, so the first completion starts the lecture and
 * later ones start desk work. Ending the worksheet requests the lecture analysis.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AudioTextSynchronizer.Tools;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using BrabeMex.AI;
using BRATAREL;

public class TeachingSimWelcomeUIManager : MonoBehaviour
{
    [Header("Surname")]
    [SerializeField] private VXRLKeyboard surnameKeyboard;
    [SerializeField] private NewVXRLInputField surnameInputField;

    [Header("Pages")]
    [SerializeField] private GameObject prefixPage;
    [SerializeField] private GameObject surnamePage;
    [SerializeField] private GameObject gradePage;
    [SerializeField] private GameObject subjectPage;
    [SerializeField] private GameObject tutorialPhaseOneParent;
    [SerializeField] private GameObject tutorialPhaseTwoParent;
    [SerializeField] private GameObject segueToWorksheetSectionParent;
    [SerializeField] private GameObject tutorialSectionUI;
    [SerializeField] private GameObject endLectureUI;
    [SerializeField] private GameObject worksheetBeginPage;
    [SerializeField] private GameObject worksheetDescriptionPage;

    [Header("UI Elements")]
    [SerializeField] private Image surnamePagePrefixImage;
    [SerializeField] private GameObject surnameConfirmSubpage;
    [SerializeField] private TextMeshProUGUI surnameConfirmSubpageText;

    [Header("Prefix Sprites")]
    [SerializeField] private Sprite msSprite;
    [SerializeField] private Sprite mrsSprite;
    [SerializeField] private Sprite mrSprite;
    [SerializeField] private Sprite drSprite;
    [SerializeField] private Sprite srSprite;
    [SerializeField] private Sprite sraSprite;

    [Header("Extras")]
    [SerializeField] PlayerTeacherPropertiesManager playerTeacherPropertiesManager;
    [SerializeField] AITeachingSimTranscriptJSONManager transcriptJSONManager;
    [SerializeField] private GameObject globalAISceneObject;
    [SerializeField] private GameObject transcriptObject;
    [SerializeField] private GameObject testAIAvatar;
    [SerializeField] private AIStudentController testAIAvatarController;
    [SerializeField] private GameObject endWorksheetSectionUI;
    [SerializeField] private LectureAnalysisManager analysisManager;
    [SerializeField] private TeachingVoiceRecordingManagerContinuous voiceRecordingManagerContinuous;
    AIStudentController testAIController;
    [SerializeField] private Button lectureBeginButton;

    [SerializeField] private CountdownUI countdownUI;
    [SerializeField] private AIConversationManager conversationManager;
    [SerializeField] private LabsAIConversationGUI conversationGUI;
    [SerializeField] private TeachingSimTranscriptUIManager transcriptUIManager;
    [SerializeField] private GameObject agentsParent;

    [Header("Whiteboard")]
    [SerializeField] private TMP_Text whiteboardText;
    /// <summary>
    /// The whiteboard title is revealed over this many seconds, whatever its length.
    /// </summary>
    private readonly float writeDuration = 3.0f;
    private Coroutine writingCoroutine;
    /// <summary>
    /// Set on the first StartWriting call and never cleared, so the whiteboard is written at most
    /// once per component.
    /// </summary>
    private bool isTextWritten = false;

    [Header("Worksheet Section")]
    [SerializeField] private VXRLKeyboard worksheetKeyboard;
    [SerializeField] private NewVXRLInputField worksheetInputField;
    [SerializeField] private GameObject worksheetConfirmPage;
    [SerializeField] private TextMeshProUGUI worksheetConfirmSubpageText;

    [SerializeField] private AIStudentManager studentManager;
    [SerializeField] private Button worksheetBeginButton;


    [Header("Audio")]
    [SerializeField] private AudioSource pageTurnAudio;
    [SerializeField] private AudioSource whiteboardAudio;
    [SerializeField] private AudioSource countdownAudio;
    [SerializeField] private AudioSource pencilsAudio;

    private void OnEnable()
    {
        // Runs every time the object is enabled, so the lecture button is usable again after a
        // re-enable even if it was pressed before.
        lectureBeginButton.interactable = true;
    }

    private void Start()
    {
        // This controller is used for RaiseHand, while the serialized testAIAvatarController is
        // used for the UI panel toggles.
        testAIController = testAIAvatar.GetComponent<AIStudentController>();

        globalAISceneObject.SetActive(false);
        transcriptObject.SetActive(false);

        lectureBeginButton.onClick.AddListener(OnClickBeginLecture);
        worksheetBeginButton.onClick.AddListener(OnClickBeginWorksheet);

        countdownUI.OnCountdownFinished += OnTutorialCountdownFinished;

        // The parameterless overload skips inactive objects, so only buttons active at Start get
        // the page-turn sound. That sound is added on top of each button's own listeners.
        Button[] buttons = GetComponentsInChildren<Button>();
        foreach (Button button in buttons)
        {
            button.onClick.AddListener(PlayPageTurnAudio);
        }

        // The test avatar's panel is hidden during any conversation, whichever student profile the
        // event carries.
        voiceRecordingManagerContinuous.OnConversationStart += OnConvoStartWithTestAgent;
        voiceRecordingManagerContinuous.OnConversationEnd += OnConvoEndWithTestAgent;
    }


    private void OnConvoStartWithTestAgent(AIStudentProfileSO studentProfile)
    {
        testAIAvatarController.SetUIPanelActive(false);
    }

    private void OnConvoEndWithTestAgent(AIStudentProfileSO studentProfile)
    {
        testAIAvatarController.SetUIPanelActive(true);
    }



    public void EndWorksheetSection()
    {
        VXRLModuleCompletion.CompleteObjective(7);
        // Requesting the analysis here is what starts the events that drive TeachingAnalysisUI and
        // its loading bar.
        analysisManager.RetrieveAnalysis();

        endWorksheetSectionUI.SetActive(false);

        studentManager.StopAutoRaiseLoop();
        pencilsAudio.Stop();
    }





    /// <summary>
    /// Agents are switched on one at a time. Each child of agentsParent is activated, then the
    /// coroutine waits until its Agent is initialized and has a behaviorsManager before moving to
    /// the next. Only when all are ready is the end-lecture UI shown and the tutorial UI hidden.
    /// </summary>
    private IEnumerator EnableAgents()
    {
        foreach (Transform agentTransform in agentsParent.transform)
        {
            agentTransform.gameObject.SetActive(true);

            yield return new WaitUntil(() =>
            {
                Agent agent = agentTransform.GetComponent<Agent>();

                return agent.IsInitialized && agent.behaviorsManager;
            });
        }

        endLectureUI.SetActive(true);
        tutorialSectionUI.SetActive(false);
    }

    private void OnClickBeginLecture()
    {
        // Disabling the button stops a second press from restarting the countdown. OnEnable turns
        // it back on.
        lectureBeginButton.interactable = false;
        countdownUI.gameObject.SetActive(true);

        countdownAudio.Play();
    }
    private void OnClickBeginWorksheet()
    {
        // Ends any conversation still running, for example with the test avatar, before the
        // worksheet countdown starts.
        transcriptUIManager.ForceEndConversation();

        worksheetBeginButton.interactable = false;
        countdownUI.gameObject.SetActive(true);
        countdownAudio.Play();
    }

    private void OnTutorialCountdownFinished()
    {
        // The agents, messages, transcript entries and transcript GUI are cleared so the lecture
        // starts without history from the tutorial conversations.
        conversationManager.Agents.Clear();
        conversationManager.Messages.Clear();
        transcriptJSONManager.transcriptJSONEntries.Clear();
        conversationGUI.DeleteAllTextEntries();

        StartCoroutine(EnableAgents());

        globalAISceneObject.SetActive(true);
        transcriptObject.SetActive(true);

        playerTeacherPropertiesManager.BeginRaycasting();

        // After the first countdown, the handler is swapped and never swapped back. Every later
        // countdown completion starts the worksheet section instead.
        countdownUI.OnCountdownFinished -= OnTutorialCountdownFinished;
        countdownUI.OnCountdownFinished += OnWorksheetCountdownFinished;
    }

    private void OnWorksheetCountdownFinished()
    {
        studentManager.BeginDeskWork();
        conversationManager.Agents.Clear();

        globalAISceneObject.SetActive(true);
        transcriptObject.SetActive(true);

        segueToWorksheetSectionParent.SetActive(false);
        endWorksheetSectionUI.SetActive(true);

        pencilsAudio.Play();
    }

    /// <summary>
    /// Builds the spoken prefix and the matching sprite. "dr" becomes "Dr." with drSprite, "sra"
    /// becomes "Señora" and "sr" becomes "Señor". Any other string is still stored with a trailing
    /// dot but finds no sprite, logs an error and continues to the surname page.
    /// </summary>
    public void SelectPrefixButton(string prefix)
    {
        if (prefix != "sra" && prefix != "sr")
        {
            playerTeacherPropertiesManager.Prefix = prefix.ToPascalCase() + "."; //Capitalized the prefix because in TTS ms -> ms. will be pronounced as m.s., which is not ideal. 
        }
        else if (prefix == "sra")
        {
            playerTeacherPropertiesManager.Prefix = "Señora";
        }
        else
        {
            playerTeacherPropertiesManager.Prefix = "Señor";
        }


        Sprite sprite = null;
        switch (prefix)
        {
            case "ms":
                sprite = msSprite;
                break;
            case "mrs":
                sprite = mrsSprite;
                break;
            case "mr":
                sprite = mrSprite;
                break;
            case "dr":
                sprite = drSprite;
                break;
            case "sr":
                sprite = srSprite;
                break;
            case "sra":
                sprite = sraSprite;
                break;
        }

        if (sprite)
        {
            SetSurnamePageSprite(sprite);
        }
        else
        {
            Debug.LogError("Selected Prefix Sprite Was Null!!");
        }

        VXRLModuleCompletion.CompleteObjective(0);

        surnameKeyboard.gameObject.SetActive(true);
        OpenPage(surnamePage);
        // The keyboard is connected after the surname page is opened, so typing goes into the
        // surname field.
        surnameKeyboard.ConnectInputFieldToKeyboard(surnameInputField);
    }

    /// <summary>
    /// All four setup pages are hidden before the target is shown, so only one is visible at a
    /// time.
    /// </summary>
    void OpenPage(GameObject nextPage)
    {
        prefixPage.SetActive(false);
        surnamePage.SetActive(false);
        gradePage.SetActive(false);
        subjectPage.SetActive(false);

        nextPage.SetActive(true);
    }


    /// <summary>
    /// Closes the lecture. It shows the segue to the worksheet, turns off the AI scene and
    /// raycasting, clears the conversation agents and forces any active conversation to end.
    /// </summary>
    public void EndLectureSection()
    {
        VXRLModuleCompletion.CompleteObjective(6);
        endLectureUI.SetActive(false);

        segueToWorksheetSectionParent.SetActive(true);

        globalAISceneObject.SetActive(false);
        playerTeacherPropertiesManager.EndRaycasting();

        conversationManager.Agents.Clear();
        transcriptUIManager.ForceEndConversation();
    }

    void SetSurnamePageSprite(Sprite sprite)
    {
        surnamePagePrefixImage.sprite = sprite;
    }

    public void BackOutOfSurnamePage()
    {
        prefixPage.SetActive(true);
        surnameKeyboard.ConnectInputFieldToKeyboard(null);
        surnamePage.SetActive(false);
    }

    public void EnterSurnameKeyboard()
    {
        // Disconnecting the keyboard stops further typing while the confirmation is shown. The
        // prefix is joined to the typed surname with a space, for example "Dr." and the entered
        // surname.
        surnameKeyboard.ConnectInputFieldToKeyboard(null);

        VXRLTranslationHandler.TranslateImmediate(surnameConfirmSubpageText, "teaching_name_confirm", playerTeacherPropertiesManager.Prefix + " " + surnameInputField.InputFieldText);
        surnameConfirmSubpage.SetActive(true);

        PlayPageTurnAudio();
    }

    public void UnconfirmSurname()
    {
        surnameConfirmSubpage.SetActive(false);
        // Reconnects the keyboard so the surname can be edited again after declining the
        // confirmation.
        surnameKeyboard.ConnectInputFieldToKeyboard(surnameInputField);

        PlayPageTurnAudio();
    }

    public void ConfirmSurname()
    {
        VXRLModuleCompletion.CompleteObjective(1);
        // The surname is stored only on confirmation, not while typing.
        playerTeacherPropertiesManager.Surname = surnameInputField.InputFieldText;
        OpenPage(gradePage);

        PlayPageTurnAudio();
    }

    public void EnterWorksheetKeyboard()
    {
        // Mirrors the surname confirmation: typing is stopped and the input field is hidden behind
        // the confirm page.
        worksheetKeyboard.ConnectInputFieldToKeyboard(null);

        VXRLTranslationHandler.TranslateImmediate(worksheetConfirmSubpageText, "teaching_worksheet_confirm", worksheetInputField.InputFieldText);

        worksheetInputField.gameObject.SetActive(false);
        worksheetConfirmPage.SetActive(true);

        PlayPageTurnAudio();
    }

    public void UnconfirmWorksheetContent()
    {
        worksheetInputField.gameObject.SetActive(true);
        worksheetConfirmPage.SetActive(false);
        worksheetKeyboard.ConnectInputFieldToKeyboard(worksheetInputField);

        PlayPageTurnAudio();
    }

    public void ConfirmWorksheetContent()
    {
        worksheetDescriptionPage.SetActive(false);
        // Unlike the setup steps, confirming the worksheet content completes no objective. It only
        // stores the text and shows the begin page.
        playerTeacherPropertiesManager.WorksheetContent = worksheetInputField.InputFieldText;
        worksheetBeginPage.SetActive(true);

        PlayPageTurnAudio();
    }

    public void SelectGrade(int grade)
    {
        VXRLModuleCompletion.CompleteObjective(2);
        playerTeacherPropertiesManager.GradeLevel = grade;
        OpenPage(subjectPage);

        PlayPageTurnAudio();
    }

    public void SelectSubject(string subject)
    {
        // Biology is the default, so any unrecognised or differently cased string, such as "math",
        // selects Biology.
        SchoolSubject selectedSubject = SchoolSubject.Biology;
        switch (subject)
        {
            case "Chemistry":
                selectedSubject = SchoolSubject.Chemistry;
                break;
            case "Biology":
                selectedSubject = SchoolSubject.Biology;
                break;
            case "History":
                selectedSubject = SchoolSubject.History;
                break;
            case "Math":
                selectedSubject = SchoolSubject.Math;
                break;
            case "Spanish":
                selectedSubject = SchoolSubject.Spanish;
                break;
            case "English":
                selectedSubject = SchoolSubject.English;
                break;
            case "Psychology":
                selectedSubject = SchoolSubject.Psychology;
                break;
            case "PoliticalScience":
                selectedSubject = SchoolSubject.PoliticalScience;
                break;
        }


        VXRLModuleCompletion.CompleteObjective(3);
        playerTeacherPropertiesManager.Subject = selectedSubject;
        tutorialPhaseOneParent.SetActive(false);
        tutorialPhaseTwoParent.SetActive(true);

        PlayPageTurnAudio();
        // Because of isTextWritten, choosing a subject again does not rewrite the whiteboard.
        StartWriting();
        whiteboardAudio.Play();

    }

    public void ActivateTranscriptAndMicListening()
    {
        globalAISceneObject.SetActive(true);
        transcriptObject.SetActive(true);
    }

    public void ActivateTestAgentAndRaiseHand()
    {
        // The search includes inactive children because the avatar is still inactive here. The
        // animation controller is applied before the avatar is activated.
        testAIAvatar.GetComponentInChildren<CustomAnimationController>(true).ApplyCustomAnimationController();
        testAIAvatar.SetActive(true);
        testAIController.RaiseHand();
    }

    public void DeactivateTestAgent()
    {
        // The conversation is ended before the avatar is deactivated, so the transcript UI is
        // returned to its idle state.
        transcriptUIManager.ForceEndConversation();
        testAIAvatar.SetActive(false);
    }

    private void StartWriting()
    {
        if (!isTextWritten)
        {
            isTextWritten = true;
            if (writingCoroutine != null)
            {
                StopCoroutine(writingCoroutine);
            }
            writingCoroutine = StartCoroutine(WriteText(playerTeacherPropertiesManager.ClassDisplayTitle));
        }
    }

    /// <summary>
    /// Reveals the translated text character by character. With 30 characters, each takes 0.1 s, so
    /// after 0.45 s floor(4.5) = 4 characters show. A long frame can push the count past the
    /// length, which the clamp keeps within Substring's range. The final call sets the full text
    /// through the translation handler.
    /// </summary>
    private IEnumerator WriteText(VXRLTranslation translation)
    {
        VXRLTranslationHandler.ClearImmediate(whiteboardText);
        string fullText = VXRLTranslationHandler.Translate(translation);


        int totalChars = fullText.Length;
        float timePerChar = writeDuration / totalChars;
        float elapsedTime = 0.0f;
        int charsToShow = 0;

        while (charsToShow < totalChars)
        {

            elapsedTime += Time.deltaTime;

            int newCharsToShow = Mathf.FloorToInt(elapsedTime / timePerChar);
            if (newCharsToShow != charsToShow)
            {

                charsToShow = newCharsToShow;

                whiteboardText.text = fullText.Substring(0, Mathf.Clamp(charsToShow, 0, totalChars));
            }

            yield return null;
        }

        VXRLTranslationHandler.TranslateImmediate(whiteboardText, translation);

    }

    private void PlayPageTurnAudio()
    {
        // A random pitch between 0.8 and 1.2 makes repeated page turns sound less uniform.
        pageTurnAudio.pitch = UnityEngine.Random.Range(0.8f, 1.2f);
        pageTurnAudio.Play();
    }

}
