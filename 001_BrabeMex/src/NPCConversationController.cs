/*
 * Runs one NPC chat exchange in the UI. StartConversation subscribes to the NPC's transcript and
 * response-end events and slides the input panel in. StartUserInput sends the typed query, waits
 * for the NPC's text and then its speech clip, and shows the formatted reply while it plays with
 * highlights. OnResponseEnd then shows the next panel chosen by currentConversationType and fires
 * eventsOnResponse. EndConversation removes the subscriptions and pauses speech, so each
 * StartConversation should be matched by one EndConversation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;
using DorsaVel;

public class NPCConversationController : MonoBehaviour
{
    /// <summary>
    /// Chooses what follows a reply: QA reopens input, MidLesson shows the response-ended group,
    /// and LessonEnd shows the lesson-end group.
    /// </summary>
    public enum ConversationType
    {
        QA,
        MidLesson,
        LessonEnd
    }

    public NPC npc;
    public ConversationType currentConversationType;

    [Header("Groups")]
    public GameObject userInputGroup;
    public GameObject responseLoadingGroup;
    public GameObject responseGroup;
    public GameObject responseEndedGroup;
    public GameObject lessonEndGroup;

    [Header("Text")]
    public TextMeshProUGUI userInputField;
    public TextMeshProUGUI responseTextObj;
    public TextMeshProUGUI transcript_text;  // TextMeshProUGUI for conversation transcript

    [Header("Animation")]
    public Animator userUIAnim;
    public RectTransform responseContent;
    public TextHighlighter_V2 textHighlighter;
    public bool enableTalkingAction;

    [Header("Events")]
    public UnityEvent eventsOnResponse;

    // Method triggered when transcript is updated
    public void OnTranscriptUpdated()
    {
        // The transcript label is optional; without it, transcript updates are simply ignored.
        if (transcript_text != null)
        {
            transcript_text.text = npc.conversation_transcript; // Update the UI with the latest transcript
        }
    }

    /// <summary>
    /// Each call adds the handlers again, so calling it twice without EndConversation makes every
    /// transcript update and response end run twice.
    /// </summary>
    public void StartConversation()
    {
        // Register the transcript updated callback
        npc.OnUpdateTranscript += OnTranscriptUpdated;

        // LessonEnd opens the lesson-end panel instead of the input panel; every other type opens
        // input.
        switch (currentConversationType)
        {
            case ConversationType.QA:
                userInputGroup.SetActive(true);
                break;
            case ConversationType.MidLesson:
                userInputGroup.SetActive(true);
                break;
            case ConversationType.LessonEnd:
                lessonEndGroup.SetActive(true);
                break;
            default:
                userInputGroup.SetActive(true);
                break;
        }

        npc.OnResponseEnd.AddListener(OnResponseEnd);
        userUIAnim.SetTrigger("SlideIn");
    }

    /// <summary>
    /// Only the input group is hidden here; any reply or end panel left open stays visible.
    /// </summary>
    public void EndConversation()
    {
        // Unregister the transcript updated callback
        npc.OnUpdateTranscript -= OnTranscriptUpdated;

        userInputGroup.SetActive(false);
        userUIAnim.SetTrigger("SlideOut");

        npc.OnResponseEnd.RemoveListener(OnResponseEnd);
        npc.PauseSpeech();
    }

    public void StartUserInput()
    {
        StartCoroutine(SendUserInput());
    }

    /// <summary>
    /// Swaps input for the loading panel, gets the reply text and then its audio, and only then
    /// reveals the reply, so the text never shows before its clip is ready.
    /// </summary>
    IEnumerator SendUserInput()
    {
        userInputGroup.SetActive(false);
        responseLoadingGroup.SetActive(true);

        npc.animator.SetTrigger("StartThinkingAction");

        string userQuery = userInputField.text;
        IEnumerator textCoroutine = npc.GetResponse(userQuery);

        object result = null;
        // Steps through the NPC's response enumerator by hand and passes each yielded value on to
        // Unity. The value yielded last is taken as the reply text.
        while (textCoroutine.MoveNext())
        {
            result = textCoroutine.Current;
            yield return result;
        }

        var text = result.ToString();

        Debug.Log("Text recieved.. starting audio generation");

        // The speech task is polled once per frame with WaitUntil, which keeps the main thread
        // free. If the task faults, reading Result throws, and the coroutine stops with the
        // loading panel still shown.
        var audioTask = npc.TextToSpeech(text); // Don't await inside coroutine
        yield return new WaitUntil(() => audioTask.IsCompleted); // Wait until the task finishes
        var clip = audioTask.Result; // Get the result after completion

        responseTextObj.text = FormatText(text);


        responseLoadingGroup.SetActive(false);
        responseGroup.SetActive(true);

        // update size
        float size = responseTextObj.preferredHeight + 45;
        // Fits the scroll content to the reply plus 45 units of padding; for example, a preferred
        // height of 300 gives 345.
        responseContent.sizeDelta = new Vector2(responseContent.sizeDelta.x, size);

        npc.animator.SetTrigger("StopThinkingAction");
        // Speech starts before the highlights, and the NPC's OnResponseEnd event later brings
        // control back to OnResponseEnd.
        npc.Speak(clip);
        if (enableTalkingAction) npc.animator.SetTrigger("StartTalkingAction");

        // start highlights
        textHighlighter.StartSequence();
        // reset user input field
        userInputField.text = "";
    }

    /// <summary>
    /// Called through the listener added in StartConversation; it stops the talking animation and
    /// opens the panel that matches the current type.
    /// </summary>
    public void OnResponseEnd()
    {
        if (enableTalkingAction) npc.animator.SetTrigger("StopTalkingAction");

        switch (currentConversationType)
        {
            case ConversationType.QA:
                userInputGroup.SetActive(true);
                break;
            case ConversationType.MidLesson:
                responseEndedGroup.SetActive(true);
                break;
            case ConversationType.LessonEnd:
                lessonEndGroup.SetActive(true);
                break;
        }

        // The reply panel is hidden and highlighting stops whatever the type, before the scene
        // events run.
        responseGroup.SetActive(false);

        // stop highlights
        textHighlighter.StopSequence();

        // call events
        eventsOnResponse.Invoke();
    }

    /// <summary>
    /// Maps an integer from UI events onto the enum; any value other than 1 or 2 selects QA, so 5
    /// becomes QA.
    /// </summary>
    public void SwitchConversationType(int type)
    {
        switch (type)
        {
            case 0:
                currentConversationType = ConversationType.QA;
                break;
            case 1:
                currentConversationType = ConversationType.MidLesson;
                break;
            case 2:
                currentConversationType = ConversationType.LessonEnd;
                break;
            default:
                currentConversationType = ConversationType.QA;
                break;
        }
    }

    /// <summary>
    /// script call
    /// </summary>
    public void SetControllerReferences(GameObject _userInputGroup, GameObject _responseLoadingGroup, GameObject _responseGroup, GameObject _responseEndedGroup, GameObject _lessonEndGroup,
                                        TextMeshProUGUI _userInputField, TextMeshProUGUI _responseTextObj,
                                        Animator _userUIAnim, RectTransform _contentTransform, TextHighlighter_V2 _textHighlighter)
    {
        // Only the UI references are set here; npc, transcript_text and the events still come from
        // the inspector.
        userInputGroup = _userInputGroup;
        responseLoadingGroup = _responseLoadingGroup;
        responseGroup = _responseGroup;
        responseEndedGroup = _responseEndedGroup;
        lessonEndGroup = _lessonEndGroup;
        userInputField = _userInputField;
        responseTextObj = _responseTextObj;
        userUIAnim = _userUIAnim;
        responseContent = _contentTransform;
        textHighlighter = _textHighlighter;
    }

    /// <summary>
    /// Helper functions
    /// </summary>
    private string FormatText(string input)
    {
        // Null or empty input is returned as it is.
        if (string.IsNullOrEmpty(input))
            return input;

        string output = "";
        bool isBold = false;

        // Each "**" pair becomes one space, so "a **b** c" becomes "a  b  c". A lone "*" is kept,
        // so "***" gives " *".
        for (int i = 0; i < input.Length; i++)
        {
            // Check for "**" occurrence
            if (i + 1 < input.Length && input[i] == '*' && input[i + 1] == '*')
            {
                // Replace "**" with a single space
                output += isBold ? " " :  " ";
                isBold = !isBold; // Toggle bold mode
                // Skips the second star so it is not read as the start of another pair.
                i++; // Skip the next "*" as it's part of "**"
            }
            else
            {
                output += input[i];
            }
        }

        return output;
    }
}
