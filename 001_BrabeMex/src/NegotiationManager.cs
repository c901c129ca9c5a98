/*
 * Runs the networked contract step of a negotiation with an AI agent, moving through the State
 * values Negotiating, IsWritingContract, IsWaitingOnContractResponse and NegotiationComplete.
 * WriteContract receives the agent's tool call, fills the contract text fields and submits them as
 * tool output. When the agent then stops speaking, OnContractWritten broadcasts the terms. Each
 * action has a local method that sends a named telegram through the photonView and a Networked
 * handler, registered in LazyRegister, that updates the animators, pens and contract on every
 * client. The master client replays the current state to players who join late.
 */
using Autohand;
using AIPlayer;
using Newtonsoft.Json;
using OpenAI;
using System.Collections;
using System.Collections.Generic;
using TelegramSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BRATAREL;
using BrabeMex.Misc;
using Photon.Pun;
using Photon.Realtime;
using NaughtyAttributes;

public class NegotiationManager : VXRLCallbacksPun, ILazyTelegram
{
	public enum State { Negotiating = 0, IsWritingContract, IsWaitingOnContractResponse, NegotiationComplete };
	private OpenAIApi openai = new OpenAIApi(null, null);
	[SerializeField] private Agent agent;
	[SerializeField] private AgentInterface agentInterface;

	public GameObject contract;
	[SerializeField] private SkinnedMeshRenderer contractSkinnedMeshRenderer;
	[SerializeField] private GameObject contractOfferGroup;

	[SerializeField] private GameObject endGroup;

	[SerializeField] private AudioSource audio;
	[SerializeField] private AudioClip pen_sound;

	[SerializeField] private ParticleSystem particle;
	[SerializeField] private GameObject amina_pen;
	[SerializeField] private GameObject player_pen;
	Animator contractAnimator;
	private string contract_text;

	[Foldout("Text"), SerializeField] public TextMeshProUGUI rent;
	[Foldout("Text"), SerializeField] public TextMeshProUGUI sublet;
	[Foldout("Text"), SerializeField] public TextMeshProUGUI parking;
	[Foldout("Text"), SerializeField] public TextMeshProUGUI deposit;
	[Foldout("Text"), SerializeField] public TextMeshProUGUI cleaning;
	[Foldout("Text"), SerializeField] public GameObject landlordSignature;
	[Foldout("Text"), SerializeField] public GameObject tenantSignature;
	[Foldout("Text"), SerializeField] public TextMeshProUGUI transcript_text;
	[Foldout("Transforms")][Label("AI holding")][SerializeField] public Transform start_position;
	[Foldout("Transforms")][Label("Center table")][SerializeField] public Transform offer_position;

	[Foldout("Audio")][Label("Opening Statement")][SerializeField] public AudioClip opening_statement;
	[Foldout("Audio")][Label("Closing Statement")][SerializeField] public AudioClip closing_statement;

	/// <summary>
	/// The sending method and the networked handlers both write state. OnPlayerEnteredRoom reads it
	/// on the master client to choose what a late joiner needs.
	/// </summary>
	private State state;

	[SerializeField] SignDocument signDocument;

    public void ViewContract()
    {
		StartCoroutine( LerpContract( start_position, offer_position, 1f ) );
    }
	public void ReturnContract()
	{
		StartCoroutine( LerpContract( offer_position, start_position, 1f ) );
	}

	/// <summary>
	/// Routes SignDocument's events here, so a pen signature calls SignContract and a counter-offer
	/// gesture calls CounterOffer.
	/// </summary>
	void Start()
	{
		contractAnimator = contractSkinnedMeshRenderer.GetComponent<Animator>();
		signDocument.OnCounterOffer +=	()									=>	CounterOffer();
		signDocument.OnSignDocument +=	()									=>	SignContract();

	} //regular start 

    public void LazyRegister() {
		// The cast gives the method group a concrete five-string delegate type. The telegram names
		// here must match the names passed to SendTelegram below.
		Telegram.Register("on_contract_written", photonView, (System.Action<string, string, string, string, string>)OnContractWrittenNetworked);
		Telegram.Register("on_counter_offer", photonView, OnCounterOfferNetworked);
		Telegram.Register("on_contract_signed", photonView, OnContractSignedNetworked);
		Telegram.Register("on_ready_to_write", photonView, OnReadyToWriteNetworked);
	}

	/// <summary>
	/// Only the master client answers, and never for itself. A new player gets only the telegram
	/// for the current state, and nothing is sent while still Negotiating.
	/// </summary>
	public override void OnPlayerEnteredRoom(Player newPlayer) {
		if (!PhotonNetwork.IsMasterClient)
			return;

		if (newPlayer == PhotonNetwork.MasterClient) 
			return;

		switch (state) {
			case State.IsWritingContract:
				photonView.SendTelegram("on_ready_to_write", newPlayer);
				break;
			case State.IsWaitingOnContractResponse:
				// The argument order here is rent, deposit, sublet, cleaning, parking, which
				// matches OnContractWrittenNetworked's parameters.
				photonView.SendTelegram("on_contract_written", newPlayer, rent.text, deposit.text, sublet.text, cleaning.text, parking.text);
				break;
			case State.NegotiationComplete:
				photonView.SendTelegram("on_contract_signed", newPlayer);
				break;
		}
	}

    public void StartNegotiation()
    {
    }

	public void NegotiationStart() 
	{
	} 
	/// <summary>
	/// Waits two seconds so the signature and pen sound play out before the contract slides back,
	/// closes, and the end group appears.
	/// </summary>
	public IEnumerator EndNegotiation() 
	{

		yield return new WaitForSeconds(2f);

		ReturnContract();
		contractAnimator.SetTrigger("ContractClose");

		EndSession();
	}

	public void EndSession() 
	{ 
		if (endGroup != null)
			endGroup.SetActive(true);
	}

	/// <summary>
	/// arg is the tool call's JSON argument object, deserialized as string pairs, and unknown keys
	/// are ignored. Rent and deposit get ".00" appended, so "1200" shows as "1200.00". The joined
	/// terms are submitted as this call's tool output for the given thread and run.
	/// </summary>
	public void WriteContract(string function, string arg, string call_id, string thread_id, string run_id)
	{
		Debug.Log("[" + function + "] [" + arg + "] [" + call_id + "] [" + thread_id + "] [" + run_id + "]");

		// The agent finishing its spoken reply triggers the broadcast through this listener. The
		// master client removes the listener in OnContractWrittenNetworked so later speech does
		// not resend the contract.
		agent.OnStopSpeaking.AddListener(OnContractWritten);

		OnReadyToWrite();

		state = State.IsWritingContract;

		// A key missing from arg leaves that field's previous text in place.
		Dictionary<string, string> args = JsonConvert.DeserializeObject<Dictionary<string, string>>(arg);

		foreach (KeyValuePair<string, string> val in args)
		{
			switch (val.Key)
			{
				case "rent":
					rent.text = val.Value + ".00";
					break;
				case "deposit":
					deposit.text = val.Value + ".00";
					break;
				case "sublet":
					sublet.text = val.Value != null ? val.Value : "";
					break;
				case "cleaning":
					cleaning.text = val.Value != null ? val.Value : "";
					break;
				case "parking":
					parking.text = val.Value != null ? val.Value : "";
					break;
			}
		}

		contract_text =
			"Rent: " + rent.text +
			"\n Deposit: " + deposit.text +
			"\n Sublet: " + sublet.text +
			"\n Cleaning: " + cleaning.text +
			"\n Parking: " + parking.text;

		ToolOutput tool_outputs = new ToolOutput { ToolCallId = call_id, Output = contract_text };
		SubmitToolOutputsRequest r_tool_output = new SubmitToolOutputsRequest { ToolOutputs = new List<ToolOutput> { tool_outputs } };

		openai.SubmitToolOutputs(r_tool_output, thread_id, run_id);
	}

	/// <summary>
	/// Sends the five terms to every client, including this one. It then moves to
	/// IsWaitingOnContractResponse so late joiners receive the written contract.
	/// </summary>
	private void OnContractWritten()
	{
		photonView.SendTelegram("on_contract_written", RpcTarget.All, rent.text, deposit.text, sublet.text, cleaning.text, parking.text);
		state = State.IsWaitingOnContractResponse;
	}

	/// <summary>
	/// Runs on each client: copies the terms into the text fields, stops the writing animation,
	/// hides the pen, plays the push animation, slides the contract to the table, and shows the
	/// landlord signature and the offer group.
	/// </summary>
	private void OnContractWrittenNetworked(string rent, string deposit, string sublet, string cleaning, string parking)
	{
        Debug.Log("Contract written");
        this.rent.text = rent;
        this.deposit.text = deposit;
        this.sublet.text = sublet;
        this.cleaning.text = cleaning;
        this.parking.text = parking;
        agent.GetAnimator.SetTrigger("StopWriting");

        if (amina_pen != null)
            amina_pen.SetActive(false);

        agent.GetAnimator.SetTrigger("PushPaper");

        ViewContract();

        if (landlordSignature != null)
            landlordSignature.SetActive(true);

        if (contractOfferGroup != null)
            contractOfferGroup.SetActive(true);
		
		if (PhotonNetwork.IsMasterClient)
			agent.OnStopSpeaking.RemoveListener(OnContractWritten);
	}

	/// <summary>
	/// This client sets NegotiationComplete immediately. Other clients set it in
	/// OnContractSignedNetworked.
	/// </summary>
	public void SignContract()
	{
		photonView.SendTelegram("on_contract_signed", RpcTarget.All);
		state = State.NegotiationComplete;
	}

	private void OnContractSignedNetworked() 
	{
		state = State.NegotiationComplete;
		// The objective is completed on each client that receives the telegram.
		VXRLModuleCompletion.CompleteObjective(1);
		tenantSignature.SetActive(true);
		contractOfferGroup.SetActive(false);
		audio.PlayOneShot(pen_sound);
		StartCoroutine(EndNegotiation());
	}
	/// <summary>
	/// Sends the counter-offer prompt to the agent for the local player. Every client then resets
	/// to Negotiating with the contract returned and closed.
	/// </summary>
	public void CounterOffer()
	{
		agentInterface.SendPromptRequestNetworked(PhotonNetwork.LocalPlayer, "I suggest a counter offer...", true);
		photonView.SendTelegram("on_counter_offer", RpcTarget.All);
		state = State.Negotiating;
	}

	private void OnCounterOfferNetworked()
    {
		state = State.Negotiating;
		ReturnContract();
		contractAnimator.SetTrigger("ContractClose");
		contractOfferGroup.SetActive(false);
	}

	/// <summary>
	/// Called from WriteContract so every client starts the writing animation before the terms
	/// arrive.
	/// </summary>
	private void OnReadyToWrite()
	{
		photonView.SendTelegram("on_ready_to_write", RpcTarget.All);
		state = State.IsWritingContract;
	}

	// Event callback for AI agent when it is ready to write
	// Opens the contract group and sets the animator for writing
	private void OnReadyToWriteNetworked()
	{
		agent.GetAnimator.SetTrigger("Writing");
		contractAnimator.SetTrigger("ContractOpen");

		if (player_pen != null)
			player_pen.SetActive(true);
		if (amina_pen != null)
			amina_pen.SetActive(true);
	}

	/// <summary>
	/// Moves and rotates the contract between two transforms over duration seconds, using t =
	/// elapsed / duration. With a duration of 1 and 0.3 s frames, t runs 0, 0.3, 0.6, 0.9 and the
	/// loop exits at 1.2, so the final lines snap to the exact end pose. A duration of 0 skips the
	/// loop and snaps at once.
	/// </summary>
	public IEnumerator LerpContract(Transform start_transform, Transform end_transform, float duration)
    {
		Vector3 start_position = start_transform.position;
		Vector3 end_position = end_transform.position;

		Quaternion start_rotation = start_transform.rotation;
		Quaternion end_rotation = end_transform.rotation;

		float timeElapsed = 0f;

		while (timeElapsed < duration)
        {
			contract.transform.position = Vector3.Lerp(start_position, end_position, timeElapsed / duration);
            contract.transform.rotation = Quaternion.Lerp(start_rotation, end_rotation, timeElapsed / duration);
            timeElapsed += Time.deltaTime;
			yield return null;
        }

        contract.transform.position = end_position;
        contract.transform.rotation = end_rotation;
    }
}
