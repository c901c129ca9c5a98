/*
 * Toggles the in-conversation UI from the voice recorder's conversation start and end events.
 * Starting shows the interrupt and end buttons through the slide layout; ending hides them.
 * ForceEndConversation sends an interrupt telegram through the conversation interface before the
 * recorder ends the conversation.
 */
using TMPro;
using UnityEngine;
using BRATAREL;
using BrabeMex.AI;

public class TeachingSimTranscriptUIManager : MonoBehaviour
{
    [SerializeField] private GameObject inConversationUIObject;
    [SerializeField] private TeachingVoiceRecordingManagerContinuous voiceRecordingManager;
    [SerializeField] private LabsAIConversationInterfaceBase labsConversationInterface;
    [SerializeField] private GameObject interruptButton;
    [SerializeField] private GameObject endConversationButton;
    [SerializeField] private LayoutSlideTransition layout;
    // Start is called before the first frame update
    void Start()
    {
        // Both handlers ignore the student profile, so any student's conversation toggles the same
        // UI.
        voiceRecordingManager.OnConversationStart += OnEnterConversation;
        voiceRecordingManager.OnConversationEnd += OnExitConversation;
    }

    public void OnEnterConversation(AIStudentProfileSO studentProfile)
    {
        layout.ShowChildren((interruptButton, true), (endConversationButton, true));
        inConversationUIObject.SetActive(true);
    }

    public void OnExitConversation(AIStudentProfileSO studentProfile)
    {
        layout.ShowChildren((interruptButton, false), (endConversationButton, false));
        inConversationUIObject.SetActive(false);
    }

    public void ForceEndConversation()
    {
        labsConversationInterface.SendInterruptTelegram();
        voiceRecordingManager.ForceEndConversation();
    }

}
