/*
 * Turns the teacher's recorded speech into text and uses it to drive spoken exchanges with
 * simulated students. Each clip goes through ProcessRecordingAsync, which checks that the local
 * user is the active speaker, transcribes the clip and hands the text to HandleSTTResult. That
 * method either steers an exchange already running, continuing or ending it by a model call, or
 * scans the text for a student's name to lower a hand or call on that student. Question and
 * call-on kickoffs pass through a three-state gate (Idle, KickoffPending, Active) that also hides
 * the student UI panels. The sttInFlight counter lets kickoffs wait for, or defer behind,
 * transcriptions still in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Photon.Pun;
using UnityEngine;
using BRATAREL;
using Newtonsoft.Json.Linq;

public class TeachingVoiceRecordingManagerContinuous : LabsVoiceRecordingManagerContinuous
{
    /// <summary>
    /// Raised by SafeDestroyAudioClip just before a clip is destroyed, so listeners can let go of
    /// the clip first.
    /// </summary>
    public Action OnBeforeDeleteAudioClip;

    [SerializeField] private AIStudentManager studentManager;
    [SerializeField] private PlayerTeacherPropertiesManager playerTeacherPropertiesManager;
    /// <summary>
    /// Overwritten with a random 0, 1 or 2 whenever a question exchange starts, because the int
    /// overload of Random.Range excludes the upper bound.
    /// </summary>
    private int maxConversationContinuations = 1;

    /// <summary>
    /// TryBeginKickoff moves Idle to KickoffPending, MarkKickoffActive moves it to Active, and
    /// ResetToIdleAndEnableUI or OnRemoveAgent return it to Idle.
    /// </summary>
    private enum ConversationState { Idle, KickoffPending, Active }
    private ConversationState conversationState = ConversationState.Idle;

    /// <summary>
    /// While either this flag or isInCallOnConversation is set, the next transcribed teacher line
    /// goes to the continue-or-end decision instead of name matching.
    /// </summary>
    private bool isInQuestionConversation = false;
    private bool isInCallOnConversation = false;
    private int currentQuestionContinuations = 0;

    /// <summary>
    /// Swapped into endTimeThreshold for the length of a student exchange; lectureEndTimeThreshold
    /// holds the value captured in Awake so it can be put back afterwards.
    /// </summary>
    private float conversationEndTimeThreshold = 1f;
    private float lectureEndTimeThreshold;

    /// <summary>
    /// Count of clips being transcribed right now, raised and lowered around
    /// ProcessRecordingAsync's try/finally.
    /// </summary>
    private int sttInFlight = 0;

    public delegate void OnConversationEnterExit(AIStudentProfileSO studentProfileOfCurrentSpeaker);
    public OnConversationEnterExit OnConversationStart;
    public OnConversationEnterExit OnConversationEnd;

    /// <summary>
    /// Holds the running student exchange. transcriptStartIndex is the message count at its start
    /// and serves as the boundary for transcript look-backs; callStartUtc is seconds since the Unix
    /// epoch.
    /// </summary>
    private class QuestionConversationContext
    {
        public AIStudentProfileSO studentProfile;
        public BRATAREL.AIConversationManager conversationManager;
        public BRATAREL.AIConversationParticipant conversationParticipant;
        public int transcriptStartIndex;
        public double callStartUtc;
    }

    private QuestionConversationContext currentContext;

    private string[] studentNames;

    /// <summary>
    /// Set when a call-on is requested while a transcription is running. The student, manager and
    /// participant wait in the three fields below until HandleSTTResult has added the teacher's
    /// line and starts the call-on.
    /// </summary>
    private bool callOnKickoffPendingDueToSTT = false;
    private AIStudentProfileSO pendingCallOnStudentProfile = null;
    private BRATAREL.AIConversationManager pendingCallOnConversationManager = null;
    private BRATAREL.AIConversationParticipant pendingCallOnParticipant = null;

    /// <summary>
    /// Caches the agent names in the same order as studentControllers, so a name match at index i
    /// maps straight back to its controller. It also subscribes to each controller's remove-agent
    /// event, and it reads endTimeThreshold after base.Awake as the lecture value to restore after
    /// each exchange.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        studentNames = new string[studentManager.studentControllers.Length];
        for (int i = 0; i < studentNames.Length; i++)
        {
            studentNames[i] = studentManager.studentControllers[i].agent.Name;
        }

        foreach (AIStudentController controller in studentManager.studentControllers)
        {
            controller.addAgentBehavior.OnRemoveAgent += OnRemoveAgent;
        }

        lectureEndTimeThreshold = endTimeThreshold;
    }

    /// <summary>
    /// Full reset whenever a student agent is removed. It clears both exchange flags, the context
    /// and any parked call-on, restores lecture timing, re-enables the panels and reopens the gate.
    /// Unlike ForceEndConversation it raises no OnConversationEnd.
    /// </summary>
    private void OnRemoveAgent()
    {
        isInQuestionConversation = false;
        isInCallOnConversation = false;
        endTimeThreshold = lectureEndTimeThreshold;
        currentContext = null;

        SetAllStudentUIActive(true);
        conversationState = ConversationState.Idle;

        callOnKickoffPendingDueToSTT = false;
        pendingCallOnStudentProfile = null;
        pendingCallOnConversationManager = null;
        pendingCallOnParticipant = null;
    }

    /// <summary>
    /// Handles one recorded clip. The clip is discarded when there is no current conversation or
    /// when the local user is not the active speaker. Otherwise it is transcribed, and failures in
    /// transcription or in the handling that follows are logged and set the conversation back to
    /// idle.
    /// </summary>
    protected override async Task ProcessRecordingAsync(AudioClip audioClip)
    {
        sttInFlight++;
        try
        {
            // Refreshed before every clip; for example, prefix "Ms." and surname "Lee" give "Ms.
            // Lee".
            BRATAREL.User.LocalUser.Name =
                playerTeacherPropertiesManager.Prefix + " " + playerTeacherPropertiesManager.Surname;

            if (!ValidateUserAndConversation(out var user, out var conversation) ||
                !IsLeadingSpeaker(conversation, user))
            {
                SafeDestroyAudioClip(audioClip);
                return;   // ⬅️ single return handles all early exits
            }

            // The busy state is set before the await, so the conversation shows the transcription
            // as pending while it runs.
            conversation.SetStateToProcessingUserSpeechToText();

            try
            {
                string result = await stt.ProcessClip(audioClip);
                await HandleSTTResult(result, conversation);
            }
            catch (Exception ex)
            {
                // Catches exceptions from the transcription and from every step that
                // HandleSTTResult awaits, and returns the conversation to idle instead of letting
                // them propagate.
                Debug.LogError("Error processing clip: " + ex.Message);
                conversation.SetStateToIdle();
            }
        }
        finally
        {
            // The finally block runs on the early-return path as well, so sttInFlight always comes
            // back down and cannot keep WaitForQuietLine waiting or call-ons deferred.
            sttInFlight--;
            SafeDestroyAudioClip(audioClip);
        }
    }

    /// <summary>
    /// Polls once per frame until no transcription is in flight or the timeout passes, whichever
    /// comes first. With the default of 1.25 s, a transcription still running after that is no
    /// longer waited for. Real time is used, so Time.timeScale has no effect.
    /// </summary>
    private async Task WaitForQuietLine(float timeoutSeconds = 1.25f)
    {
        float start = Time.realtimeSinceStartup;
        while (sttInFlight > 0 && (Time.realtimeSinceStartup - start) < timeoutSeconds)
            await Awaitable.NextFrameAsync();
    }

    /// <summary>
    /// Returns false when the local user is null or has no current conversation. As a side effect,
    /// it replaces the placeholder name "User" with the Photon nickname when one is set.
    /// </summary>
    private bool ValidateUserAndConversation(out BRATAREL.User user, out BRATAREL.AIConversationManager conversation)
    {
        user = BRATAREL.User.LocalUser;
        conversation = user?.CurrentConversation;

        if (user != null && !string.IsNullOrEmpty(PhotonNetwork.NickName) && user.Name == "User")
        {
            user.Name = PhotonNetwork.NickName;
            Debug.Log($"Updated User name from 'User' to '{PhotonNetwork.NickName}' for Labs AI conversation");
        }

        if (conversation == null)
        {
            Debug.LogError("Local player is not a participant of any conversation and should not be in recording state. Discarding clip.");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Compares the conversation's active speaker with the local user's participant, so only that
    /// speaker's clips get transcribed.
    /// </summary>
    private bool IsLeadingSpeaker(BRATAREL.AIConversationManager conversation, BRATAREL.User user)
    {
        bool isLeading = conversation.GetActiveSpeaker == user.ConversationParticipant;
        Debug.Log($"OnRecordingEnded: currentConversation.GetActiveSpeaker: {conversation.GetActiveSpeaker}, user: {user.ConversationParticipant}");
        if (!isLeading)
            Debug.Log("Local player is not the leading speaker of the conversation, discarding clip.");
        return isLeading;
    }

    /// <summary>
    /// Empty text sets the conversation back to idle. Otherwise the line is added as a message and
    /// a parked call-on is started. The line then either continues or ends the running exchange, or
    /// is scanned for student names.
    /// </summary>
    private async Task HandleSTTResult(string result, BRATAREL.AIConversationManager conversation)
    {
        if (string.IsNullOrEmpty(result))
        {
            Debug.LogError("Failed to process clip.");
            conversation.SetStateToIdle();
            return;
        }

        // Add user message
        await conversation.AddMessage(
            new BRATAREL.ConversationMessage(
                BRATAREL.User.LocalUser.ConversationParticipant,
                result
            )
        );

        // If Call-On was deferred, and the student is waiting in KickoffPending, start it now with a fresh transcript boundary
        if (callOnKickoffPendingDueToSTT && conversationState == ConversationState.KickoffPending)
        {
            // Cleared before starting, so a later transcription cannot start the same parked
            // call-on a second time.
            callOnKickoffPendingDueToSTT = false;

            // Set the new boundary to NOW (after the teacher's line)
            int updatedBoundary = pendingCallOnConversationManager.Messages.Count;

            // Not awaited; PromptCallOnStudent catches its own exceptions and resets the gate.
            _ = PromptCallOnStudent(
                pendingCallOnStudentProfile,
                pendingCallOnConversationManager,
                pendingCallOnParticipant,
                updatedBoundary
            );
        }

        // If already in any student conversation, handle logic below as before:
        if (isInQuestionConversation || isInCallOnConversation)
        {
            // A model call classifies the teacher's line. "Continue" leads to another student
            // turn, and any other reply, including an unexpected word, ends the exchange.
            if (await EvaluateIfStudentShouldContinue(currentContext.conversationManager, result))
            {
                _ = PromptContinueConversationWithTeacher(
                    result,
                    currentContext.studentProfile,
                    currentContext.conversationManager,
                    currentContext.conversationParticipant
                );
            }
            else
            {
                _ = EndConversation(
                    result,
                    currentContext.studentProfile,
                    currentContext.conversationManager,
                    currentContext.conversationParticipant
                );
            }
            // Returning here stops a line spoken during an exchange from also triggering the name
            // matching below.
            return;
        }

        // Matching is by case-insensitive substring, checked in controller order, and every branch
        // breaks, so only the first student matched is acted on. For example, a student named
        // "Sam" also matches a line containing "Samuel".
        for (int i = 0; i < studentNames.Length; ++i)
        {
            if (result.IndexOf(studentNames[i], StringComparison.OrdinalIgnoreCase) >= 0)
            {
                if (conversationState == ConversationState.Idle)
                {
                    // Naming a student whose hand is raised lowers the hand; naming a student
                    // without a raised hand calls on them. Either action happens only while the
                    // gate is Idle.
                    if (studentManager.studentControllers[i].HasHandRaised)
                    {
                        studentManager.studentControllers[i].LowerHand();
                        break;
                    }
                    else
                    {
                        studentManager.studentControllers[i].CallOnStudent();
                        break;
                    }
                }
                else
                {
                    Debug.Log("Ignored CallOnStudent trigger during pending/active conversation.");
                    break;
                }
            }
        }

        Debug.Log("...SENT!");
    }

    // Helper to build the OpenAI payload for conversation management
    private JObject BuildOpenAIPayload(string systemPrompt, string userPrompt, float temperature = 0.85f, int maxTokens = 90, string model = "gpt-4o-mini")
    {
        // The request body carries one system message and one user message. Only the system prompt
        // is trimmed.
        return new JObject
        {
            ["input"] = new JArray
            {
                new JObject { ["role"] = "system", ["content"] = systemPrompt.Trim() },
                new JObject { ["role"] = "user",   ["content"] = userPrompt }
            },
            ["temperature"] = temperature,
            ["max_output_tokens"] = maxTokens,
            ["model"] = model
        };
    }

    // ---- Kickoff gate helpers ----
    private bool TryBeginKickoff()
    {
        // Only one kickoff may be pending or active at a time. A second request made outside Idle
        // is dropped with a log and is not queued.
        if (conversationState != ConversationState.Idle)
        {
            Debug.Log($"Kickoff blocked: state is {conversationState}");
            return false;
        }
        conversationState = ConversationState.KickoffPending;
        // Panels are hidden as soon as a kickoff is claimed and stay hidden until a reset path
        // re-enables them.
        SetAllStudentUIActive(false);
        return true;
    }

    private void MarkKickoffActive()
    {
        conversationState = ConversationState.Active;
    }
    
    private void ResetToIdleAndEnableUI()
    {
        conversationState = ConversationState.Idle;
        SetAllStudentUIActive(true);
    }
    
    private void SetAllStudentUIActive(bool isActive)
    {
        // Returns quietly if the manager or its controller array is missing.
        if (studentManager == null || studentManager.studentControllers == null) return;
        foreach (var ctrl in studentManager.studentControllers)
        {
            ctrl.SetUIPanelActive(isActive);
        }
    }

    /// <summary>
    /// Returns at once. The kickoff runs in the background, and only if the gate was Idle.
    /// </summary>
    public void StartQuestionConversation(AIStudentProfileSO studentProfile,
    BRATAREL.AIConversationManager conversationManager,
    BRATAREL.AIConversationParticipant conversationParticipant)
    {
        if (!TryBeginKickoff()) return;
        _ = StartQuestionConversationInternal(studentProfile, conversationManager, conversationParticipant);
    }

    private async Task StartQuestionConversationInternal(AIStudentProfileSO studentProfile,
        AIConversationManager conversationManager,
        AIConversationParticipant conversationParticipant)
    {
        try
        {
            // Gives a transcription in progress up to 1.25 s to finish, so the teacher's last line
            // is in Messages before the boundary is recorded.
            await WaitForQuietLine();

            isInQuestionConversation = true; //Tells AI "you are in a conversation with a student"

            maxConversationContinuations = UnityEngine.Random.Range(0, 3);
            endTimeThreshold = conversationEndTimeThreshold;

            // Because transcriptStartIndex is taken after the wait, the question prompt sees
            // teacher lines up to and including the one just transcribed.
            currentContext = new QuestionConversationContext
            {
                studentProfile = studentProfile,
                conversationManager = conversationManager,
                conversationParticipant = conversationParticipant,
                transcriptStartIndex = conversationManager.Messages.Count,
                callStartUtc = DateTime.UtcNow.Subtract(DateTime.UnixEpoch).TotalSeconds
            };

            MarkKickoffActive();

            PromptStudentAskQuestion(studentProfile, conversationManager, conversationParticipant);

            OnConversationStart?.Invoke(studentProfile);
        }
        catch (Exception ex)
        {
            Debug.LogError("StartQuestionConversationInternal failed: " + ex);
            // Roll back so we never get stuck
            isInQuestionConversation = false;
            endTimeThreshold = lectureEndTimeThreshold;
            currentContext = null;
            ResetToIdleAndEnableUI();
        }
    }

    public void StartQuestionConversationWorksheetMode(AIStudentProfileSO studentProfile,
        BRATAREL.AIConversationManager conversationManager,
        BRATAREL.AIConversationParticipant conversationParticipant)
    {
        if (!TryBeginKickoff()) return;
        _ = StartQuestionConversationWorksheetInternal(studentProfile, conversationManager, conversationParticipant);
    }
    /// <summary>
    /// Follows the same steps as StartQuestionConversationInternal, except that the question is
    /// built from the worksheet topic, subject and grade instead of recent teacher lines.
    /// </summary>
    private async Task StartQuestionConversationWorksheetInternal(AIStudentProfileSO studentProfile,
        AIConversationManager conversationManager,
        AIConversationParticipant conversationParticipant)
    {
        try
        {
            await WaitForQuietLine();

            isInQuestionConversation = true;

            endTimeThreshold = conversationEndTimeThreshold;

            maxConversationContinuations = UnityEngine.Random.Range(0, 3);

            currentContext = new QuestionConversationContext
            {
                studentProfile = studentProfile,
                conversationManager = conversationManager,
                conversationParticipant = conversationParticipant,
                transcriptStartIndex = conversationManager.Messages.Count,
                callStartUtc = DateTime.UtcNow.Subtract(DateTime.UnixEpoch).TotalSeconds
            };

            MarkKickoffActive();

            PromptStudentAskQuestionDuringWorksheet(studentProfile, conversationManager, conversationParticipant);

            OnConversationStart?.Invoke(studentProfile);
        }
        catch (Exception ex)
        {
            Debug.LogError("[TVRMC] StartQuestionConversationWorksheetInternal failed: " + ex);
            isInQuestionConversation = false;
            endTimeThreshold = lectureEndTimeThreshold;
            currentContext = null;
            ResetToIdleAndEnableUI();
        }
    }

    /// <summary>
    /// The closing prompt is awaited before OnConversationEnd, whose listeners take the students out
    /// of the conversation. Flags are cleared right away, so the next teacher line is treated as
    /// lecture input even if the reply is still being generated.
    /// </summary>
    private async Task EndConversation(string result, AIStudentProfileSO studentProfile, AIConversationManager conversationManager, AIConversationParticipant conversationParticipant)
    {
        isInCallOnConversation = false;
        isInQuestionConversation = false;
        currentQuestionContinuations = 0;

        endTimeThreshold = lectureEndTimeThreshold;

        await PromptStudentEndQuestionConversation(result, studentProfile, conversationManager, conversationParticipant);
        OnConversationEnd?.Invoke(studentProfile);

        // The context is cleared only after OnConversationEnd has fired, and the gate reopens only
        // after the closing line has been requested.
        currentContext = null;
        ResetToIdleAndEnableUI();
    }

    /// <summary>
    /// Tears the exchange down at once, without requesting a closing line. It raises
    /// OnConversationEnd with the current student, or with null when there is no context, so
    /// listeners can receive a null profile. It also clears any parked call-on.
    /// </summary>
    public void ForceEndConversation()
    {
        // stop any ongoing/queued continuation turns
        currentQuestionContinuations = 0;

        // clear conversation flags
        isInCallOnConversation = false;
        isInQuestionConversation = false;

        // restore lecture timing
        endTimeThreshold = lectureEndTimeThreshold;

        // notify anyone listening that the conversation is over
        if (currentContext != null && currentContext.studentProfile != null)
        {
            OnConversationEnd?.Invoke(currentContext.studentProfile);
        }
        else
        {
            // fallback if event expects a non-null param; pass null if allowed
            OnConversationEnd?.Invoke(null);
        }

        // drop temp context
        currentContext = null;
        
        // Clear deferred call-on state so a future turn won't misfire
        callOnKickoffPendingDueToSTT = false;
        pendingCallOnStudentProfile = null;
        pendingCallOnConversationManager = null;
        pendingCallOnParticipant = null;
        
        ResetToIdleAndEnableUI();
    }

    /// <summary>
    /// Sends up to five teacher lines from before the exchange began, one per line, as context for
    /// the student's question. The first argument to GetResponse is empty, and the prompt is
    /// carried entirely in jsonBody.
    /// </summary>
    private async Task PromptStudentAskQuestion(AIStudentProfileSO studentProfile, AIConversationManager conversationManager, AIConversationParticipant conversationParticipant)
    {
        // Falls back to the current message count when no context exists.
        int boundary = currentContext?.transcriptStartIndex ?? conversationManager.Messages.Count;
        var lastTeacherMessages = GetLastTeacherMessagesUpTo(conversationManager, boundary, 5);
        string transcriptMessage = string.Join("\n", lastTeacherMessages);

        JObject jsonBody = BuildOpenAIPayload(
            systemPrompt: studentProfile.GetSystemPrompt(),
            userPrompt:
                "Your teacher just said:\n" +
                transcriptMessage +
                "\n\nYou raise your hand and ask a follow-up question:",
            temperature: 0.85f,
            maxTokens: 90,
            model: "gpt-4o-mini"
        );

        await conversationManager.GetResponse("", conversationParticipant, null, null, jsonBody, bypassTranscript: true);
    }
    
    /// <summary>
    /// Ignores the transcript and builds the question only from the worksheet content, subject and
    /// grade level. It does not touch the gate or the context itself.
    /// </summary>
    public async Task PromptStudentAskQuestionDuringWorksheet(AIStudentProfileSO studentProfile, AIConversationManager conversationManager, AIConversationParticipant conversationParticipant)
    {
        JObject jsonBody = BuildOpenAIPayload(
            systemPrompt: studentProfile.GetSystemPrompt(),
            userPrompt:
                $"You are a middle or high school student working independently on an in-class worksheet. The worksheet pertains to the topic of {playerTeacherPropertiesManager.WorksheetContent} for the subject of {playerTeacherPropertiesManager.Subject}, in the {playerTeacherPropertiesManager.GradeLevel}th grade. You must ask a question about the content of the worksheet — not about logistics like calculators, due dates, or formatting. Think about what kinds of topics are commonly found on worksheets for this grade and subject. Then, imagine a plausible question that could appear on a worksheet like that, and ask a genuine, specific question about the content. This might be a clarification, a misunderstanding, or a curiosity about one of the questions on the worksheet. Do not ask anything unrelated to the subject’s core content.",
            temperature: 0.85f,
            maxTokens: 90,
            model: "gpt-4o-mini"
        );

        await conversationManager.GetResponse("", conversationParticipant, null, null, jsonBody, bypassTranscript: true);
    }

    /// <summary>
    /// Unlike the other prompts, this one passes the teacher's line as the first argument, and it
    /// caps output at 40 tokens to keep the closing short.
    /// </summary>
    private async Task PromptStudentEndQuestionConversation(string result, AIStudentProfileSO studentProfile, AIConversationManager conversationManager, AIConversationParticipant conversationParticipant)
    {
        JObject jsonBody = BuildOpenAIPayload(
            systemPrompt: studentProfile.GetSystemPrompt(),
            userPrompt:
                "Your question has been answered. Now say a short, natural closing response — something a student might say to show they understood, like “okay, that makes sense” or “got it, thanks.” Keep it brief and don’t repeat the question.",
            temperature: 0.85f,
            maxTokens: 40,
            model: "gpt-4o-mini"
        );

        await conversationManager.GetResponse(result, conversationParticipant, null, null, jsonBody, bypassTranscript: true);
    }

    /// <summary>
    /// Does nothing unless the gate is Idle, like the question entry points.
    /// </summary>
    public void CallOnStudent(AIStudentProfileSO studentProfile, BRATAREL.AIConversationManager conversationManager, BRATAREL.AIConversationParticipant conversationParticipant)
    {
        if (!TryBeginKickoff()) return;
        _ = CallOnStudentInternal(studentProfile, conversationManager, conversationParticipant);
    }

    private async Task CallOnStudentInternal(AIStudentProfileSO studentProfile, BRATAREL.AIConversationManager conversationManager, BRATAREL.AIConversationParticipant conversationParticipant)
    {
        try
        {
            // If a clip is still being transcribed, the call-on is parked instead of started, so
            // the student answers the line that named them, and HandleSTTResult resumes it.
            // Meanwhile the gate stays in KickoffPending, which blocks other kickoffs.
            if (sttInFlight > 0)
            {
                Debug.Log("[TVRMC] Deferring Call-On until pending STT completes.");
                callOnKickoffPendingDueToSTT = true;
                pendingCallOnStudentProfile = studentProfile;
                pendingCallOnConversationManager = conversationManager;
                pendingCallOnParticipant = conversationParticipant;
                // We *did* already enter KickoffPending via TryBeginKickoff(),
                // which disabled UI — that's fine; we'll wait for the user's line.
                return;
            }

            // If no STT in-flight, wait a tick and proceed as normal
            await WaitForQuietLine();
            int boundary = conversationManager.Messages.Count; // normal path uses LAST user line
            await PromptCallOnStudent(studentProfile, conversationManager, conversationParticipant, boundary);
        }
        catch (Exception ex)
        {
            Debug.LogError("CallOnStudentInternal failed: " + ex);
            // Rolls back call-on state, lecture timing, the gate and any parked call-on, so the
            // next kickoff is not blocked.
            isInCallOnConversation = false;
            currentContext = null;
            endTimeThreshold = lectureEndTimeThreshold;
            ResetToIdleAndEnableUI();
            callOnKickoffPendingDueToSTT = false;
            pendingCallOnStudentProfile = null;
            pendingCallOnConversationManager = null;
            pendingCallOnParticipant = null;
        }
    }

    /// <summary>
    /// Starts a call-on exchange at the given transcript boundary. OnConversationStart fires here
    /// before the context is built, while the question paths raise it after MarkKickoffActive.
    /// </summary>
    private async Task PromptCallOnStudent(AIStudentProfileSO studentProfile,
        AIConversationManager conversationManager,
        AIConversationParticipant conversationParticipant,
        int boundaryIndex)
    {
        try
        {
            await WaitForQuietLine();

            isInCallOnConversation = true;
            endTimeThreshold = conversationEndTimeThreshold;

            OnConversationStart?.Invoke(studentProfile);

            currentContext = new QuestionConversationContext
            {
                studentProfile = studentProfile,
                conversationManager = conversationManager,
                conversationParticipant = conversationParticipant,
                transcriptStartIndex = boundaryIndex,
                callStartUtc = DateTime.UtcNow.Subtract(DateTime.UnixEpoch).TotalSeconds
            };

            MarkKickoffActive();

            // Takes the three latest teacher lines from the whole transcript, not limited by
            // boundaryIndex, and the prompt asks the student to answer the most recent question
            // among them.
            var lastMessages = GetLastTeacherMessagesFormatted(conversationManager, 3);
            Debug.LogError("CONVERSATION MANAGER MESSAGES");
            string transcriptMessage = string.Join("\n", lastMessages);
            
            
            // Uses a lower temperature (0.5) and a larger cap (110 tokens) than the other student
            // prompts.
            JObject jsonBody = BuildOpenAIPayload(
                studentProfile.GetSystemPrompt(),
                "Your teacher just asked you a question somewhere in this transcript summary:\n"
                + transcriptMessage
                + "\n\nIf there are multiple questions, only respond to the most recent question at the end of the string. If there are no questions, just respond to the most recent thing said by the teacher. Speak as the student, respond to the teacher, but don't include a follow up question. Only speak in first person.",
                0.5f,
                110,
                "gpt-4o-mini"
            );

            await conversationManager.GetResponse("", conversationParticipant, null, null, jsonBody, bypassTranscript: true);
        }
        catch (Exception ex)
        {
            Debug.LogError("PromptCallOnStudent failed: " + ex);
            isInCallOnConversation = false;
            currentContext = null;
            endTimeThreshold = lectureEndTimeThreshold;
            ResetToIdleAndEnableUI();
        }
    }

    /// <summary>
    /// The teacher's latest line is placed inside the user prompt, and the first argument to
    /// GetResponse stays empty.
    /// </summary>
    private async Task PromptContinueConversationWithTeacher(string result, AIStudentProfileSO studentProfile, AIConversationManager conversationManager, AIConversationParticipant conversationParticipant)
    {
        JObject jsonBody = BuildOpenAIPayload(
            systemPrompt: studentProfile.GetSystemPrompt(),
            userPrompt:
                "Your teacher responded to your previous answer:\n" + result +
                "\n\nNow say something back, casually and naturally — like a real middle/high school grade student would. " +
                "You might acknowledge what they said, ask a follow up question, respond briefly, or clarify your thinking.\n\n" +
                "Do not restate your original answer.",
            temperature: 0.85f,
            maxTokens: 90,
            model: "gpt-4o-mini"
        );

        await conversationManager.GetResponse("", conversationParticipant, null, null, jsonBody, bypassTranscript: true);
    }

    /// <summary>
    /// Sends a classifier request at temperature 0 with a 16-token cap through the manager's first
    /// agent, not the student participant. It returns true only when the cleaned reply equals
    /// "continue" ignoring case, so "Continue." with a trailing period counts as End.
    /// </summary>
    private async Task<bool> EvaluateIfStudentShouldContinue(AIConversationManager conversationManager, string teacherResponse)
    {
        JObject jsonBody = new JObject
        {
            ["input"] = new JArray
            {
                new JObject
                {
                    ["role"] = "system",
                    ["content"] = 
@"
You are a conversation flow controller for a classroom simulation.

The AI student has just answered a teacher's question. Now the teacher has responded.

Your job is to decide whether the student should say something else (CONTINUE) or stop talking (END).

Choose CONTINUE if:
- The teacher corrected the student, disagreed, or said the answer was wrong
- The teacher partially agreed or asked for clarification
- The teacher asked a follow-up question, even indirectly
- The teacher used phrases like 'that's not quite right', 'what do you think?', or 'can you try again?'
- The teacher gave a short reply that might make the student want to clarify or acknowledge

Choose END if:
- The teacher clearly said the student was correct
- The teacher explained the correct answer in full
- The teacher changed the topic or ended the exchange

You MUST respond with exactly one word: Continue or End.
"
                },
                new JObject
                {
                    ["role"] = "user",
                    ["content"] = $"Teacher response: \"{teacherResponse}\"\n\nShould the student continue speaking, or should they end the conversation? Respond with one word only: Continue or End."
                }
            },
            ["temperature"] = 0.0,
            ["max_output_tokens"] = 16,
            ["model"] = "gpt-4o-mini"
        };


        string response = await conversationManager.Agents[0].GetResponse(null, null, null, false, jsonBody);

        return CleanLLMResponse(response).Equals("continue", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Replaces non-breaking spaces, strips zero-width spaces, trims, and then removes one
    /// bracketed tag at the start. For example, " [Agent] Continue " becomes "Continue", while a
    /// tag later in the string is left in place.
    /// </summary>
    private string CleanLLMResponse(string raw)
    {
        // Normalize all possible whitespace/characters
        raw = raw.Replace("\u00A0", " ");     // non-breaking space
        raw = raw.Replace("\u200B", "");      // zero-width
        raw = raw.Trim();

        // Remove any leading [TAG] only at the start of the string
        string cleaned = System.Text.RegularExpressions.Regex.Replace(raw, @"^\s*\[[^\]]*\]\s*", "").Trim();

        Debug.Log($"Cleaned LLM Response: '{cleaned}'");
        return cleaned;
    }

    /// <summary>
    /// Returns up to count teacher lines found before endIndexExclusive, oldest first, each
    /// prefixed "Teacher: " with the bracketed teacher-name marker removed. The boundary is clamped
    /// to the list size. Example: with boundary 6, count 5 and teacher lines at 0, 2, 4 and 7, it
    /// returns the lines at 0, 2 and 4.
    /// </summary>
    private List<string> GetLastTeacherMessagesUpTo(AIConversationManager conversationManager, int endIndexExclusive, int count)
    {
        int clampedEnd = Mathf.Clamp(endIndexExclusive, 0, conversationManager.Messages.Count);
        // Look back within [0, clampedEnd) for teacher-authored messages
        var lastTeacherChunk = conversationManager.Messages
            .Take(clampedEnd)
            .Where(m => m.sender == BRATAREL.User.LocalUser.ConversationParticipant)
            .Reverse()
            .Take(count)
            .Reverse()
            .Select(m => "Teacher: " + m.content.Replace("[" + playerTeacherPropertiesManager.GetTeacherName + "]", "").Trim())
            .ToList();

        // fallback: if nothing found (rare), just take most recent teacher messages before boundary
        if (lastTeacherChunk.Count == 0)
        {
            // When no teacher line comes before the boundary, it falls back to the latest ones
            // anywhere in the transcript, which can include lines after the boundary.
            lastTeacherChunk = conversationManager.Messages
                .Where(m => m.sender == BRATAREL.User.LocalUser.ConversationParticipant)
                .Reverse()
                .Take(count)
                .Reverse()
                .Select(m => "Teacher: " + m.content.Replace("[" + playerTeacherPropertiesManager.GetTeacherName + "]", "").Trim())
                .ToList();
        }

        return lastTeacherChunk;
    }
    
    /// <summary>
    /// Uses the same selection and formatting as GetLastTeacherMessagesUpTo, but with no boundary.
    /// </summary>
    private List<string> GetLastTeacherMessagesFormatted(AIConversationManager conversationManager, int count)
    {
        return conversationManager.Messages
            .Where(m => m.sender == BRATAREL.User.LocalUser.ConversationParticipant)
            .Reverse()
            .Take(count)
            .Reverse()
            .Select(m => "Teacher: " + m.content.Replace("[" + playerTeacherPropertiesManager.GetTeacherName + "]", "").Trim())
            .ToList();
    }

    /// <summary>
    /// Listeners are notified before Destroy, so they can drop their references to the clip.
    /// </summary>
    private void SafeDestroyAudioClip(AudioClip audioClip)
    {
        OnBeforeDeleteAudioClip?.Invoke();
        Destroy(audioClip);
    }
}
