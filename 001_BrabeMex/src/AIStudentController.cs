/*
 * Drives one AI classroom student: it keeps the hand-raised flag, swaps the student's UI buttons,
 * and passes its profile and the local player's conversation participant to the continuous voice
 * recording manager to start, call on or end a question conversation. Start subscribes to the
 * recording manager's conversation-end and clip-deletion events and to the teacher properties
 * manager's grade event, so those scene references must be assigned before Start runs.
 * AIStudentManager listens to OnLowerHand and calls RaiseHand, BeginDeskWork and EndDeskWork. The
 * worksheet flag set by the desk-work pair decides whether worksheet animations pause for a
 * conversation and come back afterwards.
 */
using UnityEngine;
using TMPro;
using Photon.Pun;
using System.Collections;

using BRATAREL;
using BrabeMex.AI;

public class AIStudentController : MonoBehaviour
{
    public AddAgentToConversation addAgentBehavior;

    public AIStudentProfileSO studentProfile;

    // References
    [SerializeField] private TeachingStudentAnimBeahvior animBeahvior;
    [SerializeField] private AIStudentUI studentUI;
    [SerializeField] private CustomAnimationController customAnimationController;
    public Agent agent;
    [SerializeField] private GameObject uiParent;
    [SerializeField] private AgentPhotonRecorderHook voiceRecorderHook;

    [Header("Things Set Outside of Prefab")]
    [SerializeField] private PlayerTeacherPropertiesManager playerTeacherPropertiesManager;
    [SerializeField] private TeachingVoiceRecordingManagerContinuous voiceRecordingManagerContinuous;
    [SerializeField] private AIConversationManager conversationManager;

    [Header("Debug")]
    [SerializeField] private GameObject nameObject;
    private TextMeshProUGUI nameText;

    [SerializeField] private TextMeshProUGUI voiceText;
    [SerializeField] private TextMeshProUGUI personalityText;
    [SerializeField] private TextMeshProUGUI intelligenceText;

    private bool isInWorksheetMode = false;

    private bool hasHandRaised = false;
    public bool HasHandRaised => hasHandRaised;
    public delegate void OnRaiseHandDelegate(AIStudentController controller);
    /// <summary>
    /// Only RaiseHand raises OnRaiseHand. OnLowerHand is raised by both LowerHand and
    /// ForceLowerHandWithoutSpeaking, and AIStudentManager uses it to free the student's slot in
    /// its raised set.
    /// </summary>
    public event OnRaiseHandDelegate OnRaiseHand;
    public event OnRaiseHandDelegate OnLowerHand;

    #region Unity Methods
    private void Start()
    {
        voiceRecordingManagerContinuous.OnConversationEnd += EndQuestionConversation;

        playerTeacherPropertiesManager.OnGradeSet += SetGradeInVoiceInstructions;
        this.studentProfile.playerTeacherPropertiesManager = playerTeacherPropertiesManager;

        voiceRecordingManagerContinuous.OnBeforeDeleteAudioClip += ReleaseRecorder;

        nameText = nameObject.GetComponentInChildren<TextMeshProUGUI>();
        nameText.text = agent.Name;
    }

    private void ReleaseRecorder()
    {
        StartCoroutine(voiceRecorderHook.BeforeAudioClipDestroy());
    }

    private void SetGradeInVoiceInstructions()
    {
        string template = studentProfile.voiceInstructions;

        // Every "{grade}" token is replaced, so a template "You are in grade {grade}." with
        // GradeLevel 5 becomes "You are in grade 5.". Each OnGradeSet starts again from the
        // profile's template, so substitutions never stack.
        agent.voiceInstructions = template.Replace("{grade}", playerTeacherPropertiesManager.GradeLevel.ToString());

        voiceText.text = agent.voiceInstructions;

        personalityText.text = studentProfile.personality;
        intelligenceText.text = studentProfile.intelligence;
    }

    private void OnEnable()
    {
        StartCoroutine(LockLOD0ForLipSyncFix());
    }

    private IEnumerator LockLOD0ForLipSyncFix()
    {
        // This coroutine starts from OnEnable, so it runs again on every re-enable. It waits until
        // the agent's avatar has at least one child under avatarRoot before looking for an
        // LODGroup.
        yield return new WaitUntil(() => agent != null && agent.avatarRoot != null && agent.avatarRoot.childCount > 0);
        LODGroup lodGroup = agent.avatarRoot.GetComponentInChildren<LODGroup>();
        if (!lodGroup) yield break;
        // Pins the group to its most detailed level regardless of camera distance, then refreshes
        // the group's bounds.
        lodGroup.ForceLOD(0);                 // ensure LOD0 now
        lodGroup.RecalculateBounds();
    }
    #endregion

    #region student question
    public void RaiseHand()
    {
        hasHandRaised = true;
        studentUI.SwapToHandRaiseButton();
        OnRaiseHand?.Invoke(this);
    }

    public void LowerHand()
    {
        hasHandRaised = false;

        OnLowerHand?.Invoke(this);

        // The agent joins the conversation before the recording manager starts the question, the
        // same order CallOnStudent uses.
        addAgentBehavior.AddAgent();

        VXRLModuleCompletion.CompleteObjective(4); // ID 4 = Select a student to leave the table

        if (isInWorksheetMode)
        {
            voiceRecordingManagerContinuous.StartQuestionConversationWorksheetMode(studentProfile, conversationManager, PlayerConversationParticipantManagerBase.GetPlayerParticipant(PhotonNetwork.LocalPlayer.ActorNumber));
            // This is a one-shot handler: it removes itself on the next conversation start, so
            // worksheet animations pause only for this question.
            voiceRecordingManagerContinuous.OnConversationStart += DisableWorksheetAnimsIfApplicable;
        }
        else
            voiceRecordingManagerContinuous.StartQuestionConversation(studentProfile, conversationManager, PlayerConversationParticipantManagerBase.GetPlayerParticipant(PhotonNetwork.LocalPlayer.ActorNumber));

        studentUI.SwapToCallOnButton();
    }

    public void ForceLowerHandWithoutSpeaking()
    {
        hasHandRaised = false;

        OnLowerHand?.Invoke(this);

        studentUI.SwapToCallOnButton();

        // No conversation starts on this path, so the worksheet animation comes back at once
        // instead of waiting for EndQuestionConversation.
        if (isInWorksheetMode)
            animBeahvior.EnableWorksheetBehavior();
    }

    public void CallOnStudent()
    {
        VXRLModuleCompletion.CompleteObjective(5); // ID 5 = Call on a student to respond to your question
        
        addAgentBehavior.AddAgent();

        voiceRecordingManagerContinuous.CallOnStudent(studentProfile, conversationManager, PlayerConversationParticipantManagerBase.GetPlayerParticipant(PhotonNetwork.LocalPlayer.ActorNumber));
    }

    public void EndQuestionConversation(AIStudentProfileSO studentProfileOfLastSpeaker)
    {
        // Every controller subscribes to the same end event, so each one removes its agent
        // whenever any conversation ends. The check below limits the worksheet restore to the
        // student whose profile spoke last.
        addAgentBehavior.RemoveAgent();

        if(studentProfileOfLastSpeaker == null || studentProfileOfLastSpeaker != studentProfile)
            return;

        if (isInWorksheetMode)
            animBeahvior.EnableWorksheetBehavior();
    }

    private void DisableWorksheetAnimsIfApplicable(AIStudentProfileSO studentProfileOfLastSpeaker)
    {
        voiceRecordingManagerContinuous.OnConversationStart -= DisableWorksheetAnimsIfApplicable;
        animBeahvior.DisableWorksheetBehavior();
    }

    public void ActivateNamePlate(bool active)
    {
        nameObject.SetActive(active);
    }

    public void SetUIPanelActive(bool active)
    {
        uiParent.SetActive(active);
    }
    #endregion

    #region desk work
    public void BeginDeskWork()
    {
        // LowerHand, ForceLowerHandWithoutSpeaking and EndQuestionConversation read this flag to
        // decide how to handle the worksheet animation.
        isInWorksheetMode = true;
        animBeahvior.EnableWorksheetBehavior();
    }

    public void EndDeskWork()
    {
        isInWorksheetMode = false;
        animBeahvior.DisableWorksheetBehavior();
    }
    #endregion

    void OnDestroy()
    {
        voiceRecordingManagerContinuous.OnConversationEnd -= EndQuestionConversation;
    }
}
