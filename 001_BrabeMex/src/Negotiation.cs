/*
 * Runs a networked practice lease negotiation with a speaking AI agent. Once the room and
 * translations are ready, the master client speaks a localized opening line, and the agent's start
 * and stop events show the tutorial text and then the conversation area. When the contract tool
 * reports agreed terms, WriteContract broadcasts the writing phase and the term strings, and the
 * end of the agent's next speech pushes the contract to the player. The player either counters,
 * which closes the contract and prompts the agent again, or signs, which leads to a spoken closing
 * and AI-written feedback. Every visible phase is replayed on all clients through telegrams
 * registered in LazyRegister, and the master uses the State field to catch up late joiners.
 */
using OpenAI;
using TMPro;
using UnityEngine.EventSystems;
using BRATAREL;
using UnityEngine;
using Photon.Realtime;
using System.Collections;
using UnityEngine.Events;
using System.Collections.Generic;
using Photon.Pun;
using NaughtyAttributes;
using BrabeMex.AI;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using System;
using System.Linq;
using TelegramSystem;

public class Negotiation : VXRLCallbacksPun, ILazyTelegram, IPunObservable
{
    [SerializeField] private Agent agent;
    [SerializeField] private LabsAIConversationInterfaceBase agentInterface;
    public GameObject contract;
    [SerializeField] private SkinnedMeshRenderer contractSkinnedMeshRenderer;
    [SerializeField] private GameObject contractOfferGroup;
    [SerializeField] private GameObject endGroup;
    [SerializeField] private AudioSource audio;
    [SerializeField] private AudioClip pen_sound;
    [SerializeField] private GameObject amina_pen;
    [SerializeField] private GameObject player_pen;
    [SerializeField] private Animator tutorialTextAnimator;
    [SerializeField] private AIConversationManager conversationManager;
    [SerializeField] private GameObject conversationDetectionAreaObject;
    [SerializeField] private NegotiationContractTool contractTool;
    /// <summary>
    /// Fetched in Start from the contract renderer, so the telegram handlers that trigger contract
    /// animations must not run before Start.
    /// </summary>
    Animator contractAnimator;
    /// <summary>
    /// Set by SetContractText to a one-string summary of the five terms.
    /// </summary>
    string contract_text;

    [Foldout("Text")] public TextMeshProUGUI rent;
    [Foldout("Text")] public TextMeshProUGUI sublet;
    [Foldout("Text")] public TextMeshProUGUI parking;
    [Foldout("Text")] public TextMeshProUGUI deposit;
    [Foldout("Text")] public TextMeshProUGUI cleaning;
    [Foldout("Text")] public GameObject landlordSignature;
    [Foldout("Text")] public GameObject tenantSignature;
    [Foldout("Text")] public TextMeshProUGUI transcript_text;

    [Foldout("Transforms")]
    [Label("AI holding")] public Transform start_position;
    [Foldout("Transforms")]
    [Label("Center table")] public Transform offer_position;
    
    [Label("Opening Statement")]
    [Foldout("Audio")] public AudioClip opening_statement;
    [Label("Closing Statement")]
    [Foldout("Audio")] public AudioClip closing_statement;

    [SerializeField] private SignDocument signDocument;
    /// <summary>
    /// These are translation keys, not spoken text; each is resolved through
    /// VXRLTranslationHandler.Translate at the moment it is spoken.
    /// </summary>
    private const string OpeningStatementKey = "negotiation_opening_statement";
    private const string ClosingStatementKey = "negotiation_closing_statement";
    private const string ContractReadyKey = "negotiation_contract_ready";
    private const string CounterOfferPromptKey = "negotiation_counter_offer_prompt";

    /// <summary>
    /// Set when the agent first starts speaking and streamed by OnPhotonSerializeView, so a client
    /// that receives true skips the intro setup in StartNegotiation.
    /// </summary>
    bool hasIntroStarted = false;

    private OpenAIApi openai = new OpenAIApi(null, null);

    // Photon sync states
    public enum State
    {
        Negotiating,
        IsWritingContract,
        IsWaitingOnContractResponse,
        NegotiationComplete
    }
    private State state = State.Negotiating;

    private void Awake()
    {
        // Both stay hidden until the opening statement's speaking events turn them on.
        conversationDetectionAreaObject.SetActive(false);
        tutorialTextAnimator.gameObject.SetActive(false);
    }

    void Start()
    {
        // The contract tool supplies the five agreed terms as strings; WriteContract starts the
        // writing phase with them.
        contractTool.OnNegotiationReady += WriteContract;
        StartCoroutine(StartNegotiation());
        
        contractAnimator = contractSkinnedMeshRenderer.GetComponent<Animator>();
        // The sign-document buttons route to CounterOffer and SignContract, which broadcast to
        // every client themselves.
        signDocument.OnCounterOffer += () => CounterOffer();
        signDocument.OnSignDocument += () => SignContract();
    }
    

    public void ViewContract()
    {
        StartCoroutine(LerpContract(start_position,offer_position,1));
    }

    public void ReturnContract()
    {
        StartCoroutine(LerpContract(offer_position, start_position, 1));
    }

    /// <summary>
    /// Telegram names here must match the strings passed to SendTelegram below. The explicit Action
    /// cast on set_contract_text selects the five-string registration.
    /// </summary>
    public void LazyRegister() {
        Telegram.Register("on_contract_written", photonView, () => OnContractWrittenNetworked());
        Telegram.Register("on_counter_offer", photonView, () => OnCounterOfferNetworked());
        Telegram.Register("on_contract_signed", photonView, () => OnContractSignedNetworked());
        Telegram.Register("on_ready_to_write", photonView, () => OnReadyToWriteNetworked());
        Telegram.Register("set_contract_text", photonView, (Action<string, string, string, string, string>)((string rent, string deposit, string parking, string sublet, string cleaning) => SetContractText(rent, deposit, parking, sublet, cleaning)));
    }

    /// <summary>
    /// Only the master answers joins, with one telegram for the current phase so the newcomer
    /// replays its visuals. The Negotiating phase sends nothing, because the intro and area state
    /// come through the serialized stream.
    /// </summary>
    public override void OnPlayerEnteredRoom(Player newPlayer) {
        if (!PhotonNetwork.IsMasterClient) {
            return;
        }
        if (newPlayer == PhotonNetwork.MasterClient) {
            return;
        }
        // Catch players up on the scenario if they aren't the master client
        switch (state) {
            case State.IsWritingContract:
                photonView.SendTelegram("on_ready_to_write", newPlayer);
                break;
            case State.IsWaitingOnContractResponse:
                photonView.SendTelegram("on_contract_written", newPlayer);
                break;
            case State.NegotiationComplete:
                photonView.SendTelegram("on_contract_signed", newPlayer);
                break;
        }
    }
 
    /// <summary>
    /// Resolves the key in the selected language, logs key, language and result, then has the agent
    /// speak the result.
    /// </summary>
    private void SpeakLocalized(string key)
    {
        string result = VXRLTranslationHandler.Translate(key);
        Debug.Log(
            $"[Negotiation Localization] " +
            $"Key='{key}' | " +
            $"Language='{VXRLTranslationHandler.SelectedLanguage}' | " +
            $"Result='{result}'"
        );

        agent.SpeakText(result);
    }

    public IEnumerator StartNegotiation()
    {
        // Waits for the room, then for loaded translations with a chosen language, then one more
        // frame before checking the intro flag.
        yield return new WaitUntil(() => PhotonNetwork.InRoom);
        yield return new WaitUntil(() => VXRLTranslationRuntimeData.IsLoaded && !string.IsNullOrEmpty(VXRLTranslationHandler.SelectedLanguage));
        yield return null;

        // A client that has already received hasIntroStarted as true from the stream skips the
        // opening setup entirely.
        if (hasIntroStarted) yield break;

        // Listeners are attached on every client, but only the master client triggers the opening
        // speech.
        agent.OnStopSpeaking.AddListener(OnFinishedOpeningStatement);
        agent.OnStartSpeaking.AddListener(PlayTutorialTextAnim);

        if (PhotonNetwork.IsMasterClient)
        {
            SpeakLocalized(OpeningStatementKey);
        }
    }

    /// <summary>
    /// One-shot handler: it unsubscribes itself, so only the first speech start plays the tutorial
    /// animation.
    /// </summary>
    private void PlayTutorialTextAnim()
    {
        agent.OnStartSpeaking.RemoveListener(PlayTutorialTextAnim);
        hasIntroStarted = true;
        tutorialTextAnimator.gameObject.SetActive(true);
        tutorialTextAnimator.SetTrigger("Start");
    }
    /// <summary>
    /// One-shot handler: the conversation area opens when the opening statement ends.
    /// </summary>
    private void OnFinishedOpeningStatement()
    {
        agent.OnStopSpeaking.RemoveListener(OnFinishedOpeningStatement);
        conversationDetectionAreaObject.SetActive(true);
    }

    public void NegotiationStart() {

    }

    /// <summary>
    /// Runs on every client after signing. It waits two seconds, then returns and closes the
    /// contract; only the master client starts the spoken closing chain.
    /// </summary>
    public IEnumerator EndNegotiation()
    {
        yield return new WaitForSeconds(2);
        ReturnContract();
        contractAnimator.SetTrigger("ContractClose");
        if (PhotonNetwork.IsMasterClient) {
            conversationDetectionAreaObject.SetActive(false);
            // Chain: the closing statement ends, GiveFinalFeedback runs, and when the feedback
            // speech ends the conversation area reopens.
            agent.OnStopSpeaking.AddListener(GiveFinalFeedback);
            SpeakLocalized(ClosingStatementKey);
        }
    }

    /// <summary>
    /// Swaps listeners so that the next speech end, the feedback itself, reopens the conversation
    /// area.
    /// </summary>
    private void GiveFinalFeedback()
    {
        agent.OnStopSpeaking.RemoveListener(GiveFinalFeedback);
        agent.OnStopSpeaking.AddListener(ActivateConversationRadiusAfterAnalysis);

        SendFeedbackPayload();
    }

    private void ActivateConversationRadiusAfterAnalysis()
    {
        agent.OnStopSpeaking.RemoveListener(ActivateConversationRadiusAfterAnalysis);
        conversationDetectionAreaObject.SetActive(true);
    }

    /// <summary>
    /// Builds a request body with a system prompt that demands the selected language, and the full
    /// transcript joined by newlines as the user message. Output is capped at 250 tokens at
    /// temperature 0.8. It is sent through the conversation manager with an empty prompt and
    /// bypassTranscript set.
    /// </summary>
    async Task SendFeedbackPayload()
    {
        var messageCount = conversationManager.Messages.Count;

        JObject jsonObject = new JObject
        {
            ["input"] = new JArray
            {
                new JObject
                {
                    ["role"] = "system",
                    ["content"] = $"You are an analyst for a contract negotiation that has just finished.\r\n\r\n" +
                    $"The user's current language is {VXRLTranslationHandler.SelectedLanguage}.\r\n" +
                    $"You MUST write your entire response in {VXRLTranslationHandler.SelectedLanguage}.\r\n\r\n" +
                    "Preface your response with a short explanation about how now that the practice negotiation has finished, let's review how you did.\r\n\r\n" +
                    "Given the conversation history, return a short, balanced but honest feedback review of how the user negotiated, what they did well and what they can improve upon.\r\n\r\n" +
                    "Don't include special characters or special formatting.\r\n\r\n" +
                    "The non-user's messages are prefixed with Amina, that is who is the conversational AI. The other messages are from player(s).\r\n\r\n" +
                    "Give specific references like quotes to help bolster your analysis.\r\n\r\n" +
                    "IMPORTANT: Please try and keep the response to around 400-500 words or less."
                },
                new JObject()
                {
                    ["role"] = "user",
                    ["content"] = $"Here is the conversation history: {string.Join("\n", conversationManager.Messages.Select(m => m.GetFormattedMessage()))}"
                }
            },
            ["temperature"] = 0.8,
            ["max_output_tokens"] = 250,
            ["model"] = "gpt-4o-mini",
        };

        await conversationManager.GetResponse("", User.LocalUser.ConversationParticipant, null, null, jsonObject, bypassTranscript: true);
    }

    public void EndSession()
    {
        endGroup?.SetActive(true);
    }
    /// <summary>
    /// The order matters: the listener is added before the contract-ready line is spoken, so
    /// OnContractWritten fires when that line ends. The terms are broadcast to all clients.
    /// </summary>
    public void WriteContract(string rent,string deposit,string parking,string sublet,string cleaning)
    {
        agent.OnStopSpeaking.AddListener(OnContractWritten);
        OnReadyToWrite();
        state = State.IsWritingContract;
        SpeakLocalized(ContractReadyKey);

        SetContractTextNetworked(rent, deposit, parking, sublet, cleaning);
    }

    private void SetContractTextNetworked(string rent, string deposit, string parking, string sublet, string cleaning) {
        photonView.SendTelegram("set_contract_text", RpcTarget.All, rent, deposit, parking, sublet, cleaning);
    }

    /// <summary>
    /// Rent and deposit get ".00" appended, so "1200" becomes "1200.00" and a null rent becomes
    /// ".00". The other three terms turn null into an empty string.
    /// </summary>
    private void SetContractText(string rent, string deposit, string parking, string sublet, string cleaning) {
        this.rent.text = rent + ".00";
        this.deposit.text = deposit + ".00";
        this.parking.text = parking ?? "";
        this.sublet.text = sublet ?? "";
        this.cleaning.text = cleaning ?? "";

        this.contract_text = $"Rent: {this.rent.text}\n Deposit: {this.deposit.text}\n Sublet: {this.sublet.text}\n Cleaning: {this.cleaning.text}\n Parking: {this.parking.text}";
        // Runs on every client that receives set_contract_text, so objective 0 completes for each
        // of them.
        VXRLModuleCompletion.CompleteObjective(0);
        LabReport.Instance.AddWithTimeStamp($"Player has negotiated the following terms on their lease agreement:\nRent: {this.rent.text}" +
                $"\nDeposit: {this.deposit.text}\nParking included: {this.parking.text}\nSublet included: {this.sublet.text}" +
                $"\nCleaning included: {this.cleaning.text}");
    }
    /// <summary>
    /// Fired by the end of the contract-ready speech; the state advances only after the broadcast.
    /// </summary>
    void OnContractWritten()
    {
        photonView.SendTelegram("on_contract_written", RpcTarget.All);
        state = State.IsWaitingOnContractResponse;
    }
    /// <summary>
    /// On every client this stops the writing animation, hides the agent's pen, slides the contract
    /// to the table, and shows the landlord signature and offer buttons.
    /// </summary>
    void OnContractWrittenNetworked()
    {
        Debug.Log("Contract written");
        agent.GetAnimator.SetTrigger("StopWriting");
        amina_pen?.SetActive(false);
        agent.GetAnimator.SetTrigger("PushPaper");

        ViewContract();
        landlordSignature?.SetActive(true);

        contractOfferGroup?.SetActive(true);

        // The one-shot listener is removed only on the master client.
        if (PhotonNetwork.IsMasterClient)
        {
            agent.OnStopSpeaking.RemoveListener(OnContractWritten);
        }
    }

    /// <summary>
    /// Broadcasts the signing to all clients and marks the phase complete, so late joiners receive
    /// on_contract_signed.
    /// </summary>
    public void SignContract() {
        photonView.SendTelegram("on_contract_signed", RpcTarget.All);
        state = State.NegotiationComplete;
    }
    /// <summary>
    /// On every client this completes objective 1, shows the tenant signature, hides the offer
    /// buttons, plays the pen sound and starts EndNegotiation.
    /// </summary>
    void OnContractSignedNetworked()
    {
        Debug.LogError("Contract Signed");
        VXRLModuleCompletion.CompleteObjective(1);
        tenantSignature.SetActive(true);
        contractOfferGroup.SetActive(false);
        audio.PlayOneShot(pen_sound);
        StartCoroutine(EndNegotiation());
    }

    /// <summary>
    /// Sends the translated counter-offer prompt to the agent as the local player, closes the
    /// contract on all clients, and resets the state so late joiners are not sent a phase telegram.
    /// </summary>
    public void CounterOffer()
    {
        string counterOfferPrompt = VXRLTranslationHandler.Translate(CounterOfferPromptKey);
        Debug.Log(
            $"[Negotiation Localization] " +
            $"Key='{CounterOfferPromptKey}' | " +
            $"Language='{VXRLTranslationHandler.SelectedLanguage}' | " +
            $"Result='{counterOfferPrompt}'"
        );

        agentInterface.SendPromptRequestNetworked(PhotonNetwork.LocalPlayer, counterOfferPrompt, true);
        photonView.SendTelegram("on_counter_offer", RpcTarget.All);
        state = State.Negotiating;
    }

    private void OnCounterOfferNetworked()
    {
        Debug.LogError("Counter Offered");
        ReturnContract();
        contractAnimator.SetTrigger("ContractClose");
        contractOfferGroup.SetActive(false);
    }

    /// <summary>
    /// Broadcasts the writing visuals to all clients; the state set here is the one the master
    /// reports to joiners.
    /// </summary>
    private void OnReadyToWrite() {
        photonView.SendTelegram("on_ready_to_write", RpcTarget.All);
        state = State.IsWritingContract;
    }

    /// <summary>
    /// Starts the agent's writing animation, opens the contract and shows both pens.
    /// </summary>
    private void OnReadyToWriteNetworked() {
        agent.GetAnimator.SetTrigger("Writing");
        contractAnimator.SetTrigger("ContractOpen");
        player_pen?.SetActive(true);
        amina_pen?.SetActive(true);
    }

    /// <summary>
    /// Each frame it interpolates position and rotation by elapsed/duration. With duration 1 and
    /// 0.25 s elapsed, the contract is a quarter of the way. The position is then snapped to the
    /// end; with a zero duration the loop is skipped and the contract jumps.
    /// </summary>
    public IEnumerator LerpContract(Transform start_transform, Transform end_transform, float duration)
    {
        Vector3 start_position = start_transform.position;
        Vector3 end_position = end_transform.position;

        Quaternion start_rotation = start_transform.rotation;
        Quaternion end_rotation = end_transform.rotation;

        float timeElapsed = 0;
        while (timeElapsed < duration)
        {
            contract.transform.position = Vector3.Lerp(start_position, end_position, timeElapsed / duration);
            contract.transform.rotation = Quaternion.Lerp(start_rotation, end_rotation, timeElapsed / duration);

            timeElapsed += Time.deltaTime;
            yield return null;
        }
        contract.transform.position = end_position;
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // The write order, intro flag then area state, must match the read order below.
        if (stream.IsWriting)
        {
            stream.SendNext(hasIntroStarted);
            stream.SendNext(conversationDetectionAreaObject.activeSelf);
        }
        else
        {
            bool serializedHasIntroStarted = (bool)stream.ReceiveNext();
            bool serializedRadiusObjectState = (bool)stream.ReceiveNext();

            // Values are applied only when they differ, so the area object is toggled only on a
            // real change, not on every packet.
            if (hasIntroStarted != serializedHasIntroStarted)
            {
                hasIntroStarted = serializedHasIntroStarted;
            }

            if (conversationDetectionAreaObject.activeSelf != serializedRadiusObjectState)
            {
                conversationDetectionAreaObject.SetActive(serializedRadiusObjectState);
            }
        }
    }
}
