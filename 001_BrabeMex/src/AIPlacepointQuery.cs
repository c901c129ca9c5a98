/*
 * Turns an object placed on a networked place point into a spoken request to an AI agent, and also
 * lets a free text string take the object's place. A placement or a manual query on any client is
 * forwarded to the master client through the telegram system, unless the master placed the object
 * itself. The master finds the object, picks its display name and fills that name into the prompt
 * template. It then builds a two-message request body and hands it to the conversation manager.
 * The registered telegram names in LazyRegister must match the strings used when sending.
 */
using Autohand;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;
using BrabeMex.AI;
using UnityEngine.Events;
using BRATAREL;
using BrabeMex;
using DorsaVel;
using NaughtyAttributes;
using BrabeMex.Misc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

public class AIPlacepointQuery : MonoBehaviourPun, ILazyTelegram
{
    [Header("If the placed object has the script 'PrettyNameStore' on it, it will use that name. Otherwise, GameObject name will be used by the agent to refer to the object.")]
    [SerializeField] private Agent agent;
    [SerializeField] private AIConversationManager conversationManager;
    
    [Space]
    [SerializeField] private bool requirePlacedObjectToHaveTag;
    [SerializeField, Header("This refers to the script called Tags created by Riley, NOT the unity tag system"), ShowIf("requirePlacedObjectToHaveTag")] private string requiredObjectTag = "QueryObject";
    
    [Space]
    [Header("Here is the custom payload prompt that the agent will use. Whenever you want to reference the name of the placed object, use {placedObjectName}")]
    [SerializeField, TextArea(3, 10)] private string customPayloadPrompt = "A student just placed a {placedObjectName} in front of you. You enthusiastically respond with an explanation of what it is and how it functions within the human body.";
     
    [Space]
    [Header("If you are binding QueryObject() to the OnPlace event in inspector, check this. Otherwise it will be bound in script. IMPORTANT - Use OnPlaceLocalWithRefs")]
    [SerializeField] private bool bindPlaceEventInInspector;
    [SerializeField, HideIf("bindPlaceEventInInspector")] private PlacePointNetworked placePoint;
    
    [Space, Header("Min word count for the agent's responses. Usually 50-70 is sufficient."), SerializeField] private int minWordCount = 70;
    [Space, Header("Max word count for the agent's responses. Usually 120-150 is sufficient."), SerializeField] private int maxWordCount = 120;

    private double tokensPerWord = 1.33;
    private double safetyBuffer = 1.2;

    private int maxTokens;

    // Stored name of what was last placed
    private string currentlyPlacedObjectName;
    /// <summary>
    /// Reads only the local agent's state, so each client decides for itself whether to drop a new
    /// request.
    /// </summary>
    private bool isAgentBusy => agent.IsThinking || agent.IsSpeaking;

    /// <summary>
    /// maxTokens is computed once here, so later changes to maxWordCount only change the prompt
    /// text and not the token limit; with the defaults, floor(120 × 1.33 × 1.2) = floor(191.52) =
    /// 191.
    /// </summary>
    private void Awake() {
        if (!bindPlaceEventInInspector && placePoint != null) {
            placePoint.OnPlaceLocalWithRefs.AddListener(QueryObjectToMaster);
        }

        // Calculate max tokens needed based on the max word count, with a safety buffer.
        maxTokens = (int)System.Math.Floor(maxWordCount * tokensPerWord * safetyBuffer);
    }

    /// <summary>
    /// The master runs the query directly; other clients send the placed object's view ID and their
    /// actor number so the master can resolve both. The grabbable must carry a PhotonView.
    /// </summary>
    public void QueryObjectToMaster(Autohand.PlacePoint placePoint, Autohand.Grabbable grabbable) {
        if (isAgentBusy) {
            return;
        }

        if (PhotonNetwork.IsMasterClient) {
            QueryObject(grabbable.GetComponent<PhotonView>().ViewID, PhotonNetwork.LocalPlayer.ActorNumber);
        }
        else {
            photonView.SendTelegram("SendQuery", RpcTarget.MasterClient, grabbable.GetComponent<PhotonView>().ViewID, PhotonNetwork.LocalPlayer.ActorNumber);
        }
    }

    // so that we can manually fire the ToSpeechAPI method, but still have it go through the telegram system
    public void ManualSendStringQuery(string query) {
        if (isAgentBusy) {
            return;
        }

        // Unlike object placement, this always goes through the telegram, even on the master.
        photonView.SendTelegram("SendQueryManual", RpcTarget.MasterClient, query);
    }

    private void QueryString(string input) {
        QueryManualAsync(input);
    }

    /// <summary>
    /// Runs on the master. A failed tag check drops the request silently. The PrettyNameStore
    /// search includes inactive children, and the object name is used when none is found.
    /// </summary>
    private void QueryObject(int placedObjectViewID, int requesterActorNumber) {
        GameObject placedObject = PhotonView.Find(placedObjectViewID).gameObject;
        if (requirePlacedObjectToHaveTag && !placedObject.IsTaggedAs(requiredObjectTag)) return;

        currentlyPlacedObjectName = placedObject.GetComponentInChildren<PrettyNameStore>(true) ? placedObject.GetComponentInChildren<PrettyNameStore>(true).PrettyNameOfObject : placedObject.name;
        QueryObjectAsync(currentlyPlacedObjectName, requesterActorNumber);
    }
    
    private async Task QueryObjectAsync(string placedObjectName, int requesterActorNumber) {
        string customPayload = customPayloadPrompt.Replace("{placedObjectName}", placedObjectName) + $" IMPORTANT: keep your entire response under {maxWordCount} words. Try to keep your response above {minWordCount} words. Do not use emojis or emoticons in your response. This student speaks {VXRLTranslationHandler.SelectedLanguage} so please respond in that language.";

        JObject payload = BuildOpenAIPayload(agent.instructions, customPayload, 0.7f, maxTokens, "gpt-4o-mini");
        
        User targetUser;
        // If no user matches the actor number, targetUser stays null and the local user's
        // participant is used instead.
        PlayerUsersManager.Instance.TryGetUser(requesterActorNumber, out targetUser);
        AIConversationParticipant other = targetUser != null ? targetUser.ConversationParticipant : User.LocalUser.ConversationParticipant;

        // The empty prompt with bypassTranscript means the prebuilt payload carries the whole request.
        await conversationManager.GetResponse("", other, null, null, payload, bypassTranscript: true);
    }

    /// <summary>
    /// The parameter receives the whole manual query, which replaces the name placeholder. No
    /// language line is added here, and no participant is passed.
    /// </summary>
    private async Task QueryManualAsync(string placedObjectName) {
        string customPayload = customPayloadPrompt.Replace("{placedObjectName}", placedObjectName) + $" IMPORTANT: keep your entire response under {maxWordCount} words. Try to keep your response above {minWordCount} words. Do not use emojis or emoticons in your response.";

        JObject payload = BuildOpenAIPayload(agent.instructions, customPayload, 0.7f, maxTokens, "gpt-4o-mini");
        await conversationManager.GetResponse("", null, null, null, payload, bypassTranscript: true);
    }

    /// <summary>
    /// Builds the OpenAI Responses API request body.
    /// </summary>
    private JObject BuildOpenAIPayload(
        string systemPrompt,
        string userPrompt,
        float temperature = 0.85f,
        int maxTokens = 90,
        string model = "gpt-4o-mini"
    ) {
        // Only the system prompt is trimmed. Both callers pass every argument, so the defaults are
        // not used here.
        return new JObject {
            ["input"] = new JArray
            {
                new JObject { ["role"] = "system", ["content"] = systemPrompt.Trim() },
                new JObject { ["role"] = "user", ["content"] = userPrompt }
            },
            ["temperature"] = temperature,
            ["max_output_tokens"] = maxTokens,
            ["model"] = model
        };
    }


    // call this in Awake or Start to register the message marked with telegram attribute
    public void LazyRegister() {
        // The delegate signatures (int, int) and (string) must match the argument types sent with
        // each telegram name.
        TelegramSystem.Telegram.Register("SendQuery", photonView, new System.Action<int, int>(QueryObject));
        TelegramSystem.Telegram.Register("SendQueryManual", photonView, new System.Action<string>(QueryString));
    }
}
