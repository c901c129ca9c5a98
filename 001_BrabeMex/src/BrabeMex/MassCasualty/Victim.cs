/*
 * Runs one triage victim in a networked Photon mass-casualty simulation. A local call such as
 * Talk, Send or SetTag goes through Interact. Interact marks the victim busy, sends an
 * "enter_interaction" telegram so other clients replay the same key, type and timestamp through
 * DoInteraction, runs it locally, and then clears busy with "exit_interaction". DoInteraction
 * plays optional dialog and then acts on the event type: it sets tags, applies treatment, switches
 * observation or diagnosis modes, shows vitals, or sends the victim to a location. A send either
 * walks the victim, with movement driven by the master client, or hands the victim to an EMT.
 * OnArrived records where the victim ended up, and InitForOtherPlayer gives late joiners the
 * current tag, place and mode.
 */
using ExtensionMethods;
using Newtonsoft.Json;
using NaughtyAttributes;
using Photon.Pun;
using Photon.Realtime;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TelegramSystem;
using UnityEngine;
using UnityEngine.AI;
using VXRL.LocalizationSDK;
using VXRL.NPCDialogSystem;
using Random = UnityEngine.Random;
using DOC;
using DOC.Effects;
using TriLibCore;
using TriLibCore.Samples;
using UMA.CharacterSystem;
using AbxrLib.Runtime;
using System.Text.RegularExpressions;
using System;
using UnityEngine.Events;

namespace BrabeMex.MassCasualty
{
    /// <summary>
    /// Holds the victim's correct and current triage tag, its vitals, its place and its
    /// destination. Implements ILazyTelegram, so its network handlers are bound through
    /// LazyRegister rather than in Awake.
    /// </summary>
    public class Victim : CallaTixNPC, ILazyTelegram
    {
        /// <summary>
        /// The tag graders compare against. The tag line written to the lab report shows both this
        /// and currentTag.
        /// </summary>
        [SerializeField] private TriageTag correctTag = TriageTag.GREEN;

        [SerializeField] private Animator animator;
        [SerializeField] private GameObject observation;

        /// <summary>
        /// Changed only by InternalSetTag. InitForOtherPlayer sends it to late joiners as its enum
        /// name, and they replay it as a Tag interaction.
        /// </summary>
        [SerializeField] private TriageTag currentTag;
        [SerializeField] private Location correctLocation;
        [SerializeField] private Renderer tagRenderer;

        /// <summary>
        /// Set through SetCurrentPlace or by a late-join update. A walking send calls Remove on it
        /// before the victim looks for a new seat.
        /// </summary>
        [SerializeField] private VictimPlace currentPlace;

        /// <summary>
        /// Holds lower-cased diagnosis keys with digits removed. AddDiagnosis adds a key only once,
        /// and RemoveDiagnosis drops it.
        /// </summary>
        public List<string> diagnoses = new List<string>();

        [SerializeField] private VictimStatus status;

        /// <summary>
        /// Written only by OnArrived, which copies toLocation into it. After a send, DoInteraction
        /// reads it to switch the dialog buttons, and ExitScene reads it to set sentOnAmbulance.
        /// </summary>
        [HideInInspector] public Location currentLocation = Location.NONE;

        /// <summary>
        /// Once true, DoInteraction returns at once for any interaction on this client.
        /// </summary>
        private bool exitedScene = false;

        public bool requiresAmbulance = false;
        public bool sentOnAmbulance = false;

        /// <summary>
        /// Hidden in the inspector while canMoveOnOwn is true. On the EMT path it chooses the
        /// stretcher prop and trigger instead of the wheelchair.
        /// </summary>
        [HideIf("canMoveOnOwn")] public bool requiresStretcher = false;

        /// <summary>
        /// Together with canFollowInstructions, this decides whether a Send walks the victim or
        /// calls an EMT. A victim that cannot move and is tagged GREEN is refused a Send.
        /// </summary>
        public bool canMoveOnOwn = true;
        public bool canFollowInstructions = true;

        private bool nameRevealed = false;

        /// <summary>
        /// Set true when an EMT is called. The EMT branch of a Send stays suspended until
        /// SetTransporting(false) clears it.
        /// </summary>
        private bool _transporting = false;

        public Ambulance.Trip trip;

        /// <summary>
        /// Each downbeat and upbeat of this heartbeat triggers both wrist vibration instances;
        /// LocalInit subscribes them.
        /// </summary>
        [SerializeField] private Heartbeat heartBeat;

        /// <summary>
        /// Used only for its bpm, which SetRespiratoryRate keeps equal to the breathing rate.
        /// </summary>
        [SerializeField] private Heartbeat respiratoryRate;

        [SerializeField] private Autohand.Grabbable wristL;
        [SerializeField] private Autohand.Grabbable wristR;

        [SerializeField] private MeshRenderer leftWristBand;
        [SerializeField] private MeshRenderer rightWristBand;

        public float radialPulseIntensity = 1f;

        [SerializeField] VictimGradeSheet victimGradeSheet;

        [SerializeField] private TagEvents tagEvents;

        private float timeWaitedUntilFirstAddressed = 0f;
        private float timeWaitedUntilSentToCorrectLocation = 0f;

        public Autohand.HandPoseScriptable grabWristPose;

        [TextArea(2, 4)]
        [SerializeField] private List<InteractionEvent> conversationLog = new List<InteractionEvent>();

        /// <summary>
        /// Holds the player running the local InteractionRoutine, and is null between interactions.
        /// Replayed remote interactions do not set it.
        /// </summary>
        public Player currentPlayer;

        /// <summary>
        /// A key into dialog.dialogOptionGroupsMap. SwitchState changes it only to keys that exist,
        /// so GetCurrentState can index the map directly.
        /// </summary>
        public string stateLabel = "initial";

        public bool inObservationMode = false;
        public bool inDiagnosisMode = false;

        /// <summary>
        /// Set when the victim is sent to triage. It is passed to late joiners, who switch their
        /// interface to the "treatment" state.
        /// </summary>
        private bool inTreatment = false;

        public VictimGradeSheet GradeSheet { get => victimGradeSheet; }

        /// <summary>
        /// The destination of the trip in progress. OnArrived reports it, moves it into
        /// currentLocation and resets it to NONE.
        /// </summary>
        private Location toLocation = Location.NONE;

        [SerializeField] private ControlChildRenderers controlChildRenderers;

        /// <summary>
        /// Inspector hooks for tag changes. onTagChange fires for any new tag other than NONE,
        /// onTagNoChange fires when the same tag is applied again, and onTagRemove fires when the
        /// tag is set to NONE.
        /// </summary>
        [Serializable]
        public class TagEvents
        {
            public UnityEvent<TriageTag> onTagChange;
            public UnityEvent onTagNoChange;
            public UnityEvent onTagRemove;
        }

        /// <summary>
        /// Runs the base setup first, so the navigator and handler references are ready. It then
        /// listens for networked arrival so OnArrived can end the walk in a Send, and points the
        /// grade sheet and interaction handler back at this victim.
        /// </summary>
        protected void Awake()
        {
            base.Awake();

            networkedNavigator.onArrivedNetworked.AddListener(OnArrived);

            InitializeReferences();
        }

        /// <summary>
        /// Binds each telegram name to a handler on this PhotonView. The names and argument orders
        /// must match the SendTelegram calls in InteractionRoutine and InitForOtherPlayer. The
        /// explicit Action casts pick the delegate type for the handlers that take several
        /// parameters.
        /// </summary>
        public void LazyRegister()
        {
            Telegram.Register("player_enter_vicinity", this.photonView, NetworkPlayerEnterVicinity);
            Telegram.Register("player_exit_vicinity", this.photonView, NetworkPlayerExitVicinity);
            Telegram.Register("enter_interaction", this.photonView, new System.Action<string, Player, SimulationEvent.Type, float>(StartInteractionRPC));
            Telegram.Register("exit_interaction", this.photonView, ExitInteractionRPC);
            Telegram.Register("updateVictimForNewPlayer", this.photonView, new System.Action<string, bool, bool, bool, int, int>(UpdateVictimForNewPlayer));
            Telegram.Register("emtFail", this.photonView, EMTFail);
            Telegram.Register("placeFail", this.photonView, PlaceFail);
        }

        public PhotonView GetPhotonView
        {
            get { return photonView; }
        }

        public Animator GetAnimator
        {
            get { return animator; }
        }

        public NavMeshObstacle Obstacle
        {
            get { return navMeshObstacle; }
        }

        public NPCDialog Dialog
        {
            get { return dialog; }
        }

        public TriageTag CurrentTag
        {
            get { return currentTag; }
        }

        public TriageTag CorrectTag
        {
            get { return correctTag; }
        }

        public Location CorrectFinalLocation
        {
            get { return correctLocation; }
        }

        public VictimPlace CurrentPlace
        {
            get { return currentPlace; }
        }

        public void SetCanMoveOnOwn(bool val)
        {
            canMoveOnOwn = val;
        }

        public bool GetNameRevealed
        {
            get { return nameRevealed; }
        }

        public void RevealName()
        {
            nameRevealed = true;
        }

        public void SetTransporting(bool val)
        {
            _transporting = val;
        }

        /// <summary>
        /// Registers the victim under its PhotonView ViewID while enabled, and OnDisable removes
        /// it. Nothing is registered when no SimulationInstance exists.
        /// </summary>
        public void OnEnable()
        {
            if (SimulationInstance.Instance != null)
            {
                SimulationInstance.Instance.victimMap.Add(this.photonView.ViewID, this);
            }
        }

        public void OnDisable()
        {
            if (SimulationInstance.Instance != null)
            {
                SimulationInstance.Instance.victimMap.Remove(this.photonView.ViewID);
            }
        }

        private void InitializeReferences()
        {
            victimGradeSheet.SetVictimRef(this);
            interactionHandler.victim = this;
        }

        /// <summary>
        /// Only the master client turns on the agent and navigator. On other clients this and
        /// DisableNavigation do nothing.
        /// </summary>
        public void EnableNavigation()
        {
            if (PhotonNetwork.IsMasterClient)
            {
                navMeshAgent.enabled = true;
                navigator.enabled = true;
            }
        }

        public void DisableNavigation()
        {
            if (PhotonNetwork.IsMasterClient)
            {
                navMeshAgent.enabled = false;
                navigator.enabled = false;
            }
        }

        /// <summary>
        /// LocalInit wires haptics and wrist poses at once. SyncedInit only waits for a simulation
        /// instance and for the simulation to start, and does nothing afterwards.
        /// </summary>
        private void Start()
        {
            LocalInit();
            StartCoroutine(SyncedInit());
        }

        private IEnumerator SyncedInit()
        {
            yield return new WaitUntil(() => SimulationInstance.Instance != null);
            yield return new WaitUntil(() => SimulationInstance.Instance.InSimulation);
        }

        /// <summary>
        /// Labels with no dialog group are ignored, so stateLabel always names an existing group.
        /// On a valid switch the vitals are reapplied from status to the breathing animation and
        /// the heartbeat.
        /// </summary>
        public void SwitchState(string newState)
        {
            if(dialog.dialogOptionGroupsMap.ContainsKey(newState))
            {
                stateLabel = newState;
                SetRespiratoryRate(status.vitals.respiratoryRate);
                SetHeartRate(status.vitals.pulse);
            }
        }

        /// <summary>
        /// Joins the dialog's first and last name with one space.
        /// </summary>
        public string GetName
        {
            get
            {
                return dialog.firstName + " " + dialog.lastName;
            }
        }

        /// <summary>
        /// Picks the vibration instance for the grabbed wrist, sets it to 0.5 and routes it only to
        /// the hand that grabbed. The grab argument is not used.
        /// </summary>
        private void AddVibration(Autohand.Hand hand, Autohand.Grabbable grab, bool leftArm)
        {
            VibrationInstance _instance = leftArm ? vibrationForRadialIntensityLeftArm : vibrationForRadialIntensityRightArm;

            _instance.vibrationIntensity = 0.5f;
            _instance.affectsLeftHand = hand.left;
            _instance.affectsRightHand = !hand.left;
        }

        /// <summary>
        /// Sets the wrist's vibration to zero. The heartbeat subscriptions made in LocalInit stay
        /// in place.
        /// </summary>
        private void RemoveVibration(Autohand.Hand hand, Autohand.Grabbable grab, bool leftArm)
        {
            VibrationInstance _instance = leftArm ? vibrationForRadialIntensityLeftArm : vibrationForRadialIntensityRightArm;

            _instance.vibrationIntensity = 0;
            _instance.affectsLeftHand = hand.left;
            _instance.affectsRightHand = !hand.left;

        }

        /// <summary>
        /// Every heartbeat downbeat and upbeat calls Vibrate on both wrist instances, and how
        /// strongly each hand feels it depends on the intensity set by grabbing or releasing a
        /// wrist. Both wrists are then given the same grab pose.
        /// </summary>
        private void LocalInit()
        {
            heartBeat.OnDownbeat += () => { vibrationForRadialIntensityRightArm.Vibrate(); };
            heartBeat.OnDownbeat += () => { vibrationForRadialIntensityLeftArm.Vibrate(); };
            heartBeat.OnUpbeat += () => { vibrationForRadialIntensityRightArm.Vibrate(); };
            heartBeat.OnUpbeat += () => { vibrationForRadialIntensityLeftArm.Vibrate(); };

            wristL.onGrab.AddListener((hand, grab) => { AddVibration(hand, grab, true); });
            wristL.onRelease.AddListener((hand, grab) => { RemoveVibration(hand, grab, true); });

            wristR.onGrab.AddListener((hand, grab) => { AddVibration(hand, grab, false); });
            wristR.onRelease.AddListener((hand, grab) => { RemoveVibration(hand, grab, false); });

            wristR.transform.GetComponent<Autohand.GrabbablePose>().poseScriptable = grabWristPose;
            wristL.transform.GetComponent<Autohand.GrabbablePose>().poseScriptable = grabWristPose;
        }

        /// <summary>
        /// The animator's "rr" parameter is in breaths per second: a rate of 18 gives 18 / 60 =
        /// 0.3.
        /// </summary>
        public void SetRespiratoryRate(int rate)
        {
            animator.SetFloat("rr", rate / 60f);
            respiratoryRate.bpm = rate;
        }

        public void SetHeartRate(int rate)
        {
            heartBeat.bpm = rate;
        }

        public DialogOptionGroup GetCurrentState
        {
            get
            {
                return dialog.dialogOptionGroupsMap[stateLabel];
            }
        }

        public VictimStatus Status
        {
            get { return status; }
        }

        /// <summary>
        /// Receives the "enter_interaction" telegram. It marks the victim busy and replays
        /// DoInteraction with the sender's key, type and timestamp, so clients agree on the event
        /// time. ExitInteractionRPC clears busy when the sender finishes.
        /// </summary>
        public void StartInteractionRPC(string key, Player player, SimulationEvent.Type type, float time)
        {
            SetBusy(true);
            StartCoroutine(DoInteraction(key, player, type, time));
        }

        public void ExitInteractionRPC()
        {
            SetBusy(false);
        }

        /// <summary>
        /// Fires the local attention event. The networked vicinity handlers registered in
        /// LazyRegister have empty bodies.
        /// </summary>
        public void PlayerEnterVicinity()
        {
            onAttentionOnLocal?.Invoke();
        }

        private void NetworkPlayerEnterVicinity(Player player)
        {
        }

        public void PlayerExitVicinity()
        {
            onAttentionAwayFromLocal?.Invoke();
        }

        private void NetworkPlayerExitVicinity(Player player)
        {
        }

        /// <summary>
        /// One vibration instance per arm. AddVibration and RemoveVibration change their intensity
        /// and target hand, and the heartbeat triggers them.
        /// </summary>
        [SerializeField]
        private VibrationInstance vibrationForRadialIntensityLeftArm;
        [SerializeField]
        private VibrationInstance vibrationForRadialIntensityRightArm;

        /// <summary>
        /// Requests made while busy are dropped. Busy is also set on remote clients while another
        /// player's interaction replays, so one interaction runs at a time per victim on each
        /// client.
        /// </summary>
        public void Interact(string key, Player player, SimulationEvent.Type type)
        {
            if (this.busy)
            {
                return;
            }
            StartCoroutine(InteractionRoutine(key, player, type));
        }

        /// <summary>
        /// The order matters. Busy is set before anything else, the sim time is read once (-1 when
        /// there is no simulation instance), and other clients are told before the local run, so
        /// every client replays the same key, type and time. Busy is cleared and "exit_interaction"
        /// is sent only after the whole DoInteraction, which includes waiting for a walk or an EMT
        /// trip.
        /// </summary>
        private IEnumerator InteractionRoutine(string key, Player player, SimulationEvent.Type type)
        {
            SetBusy(true);
            currentPlayer = player;
            float time = SimulationInstance.Instance != null ? SimulationInstance.Instance.GetCurrentSimTime : -1f;
            photonView.SendTelegram("enter_interaction", RpcTarget.Others, key, player, type, time);
            yield return StartCoroutine(DoInteraction(key, player, type, time));
            SetBusy(false);
            currentPlayer = null;
            photonView.SendTelegram("exit_interaction", RpcTarget.Others);
        }

        /// <summary>
        /// Runs an interaction without changing busy. A late-join update uses it to re-enter
        /// observation mode.
        /// </summary>
        public void DoInteractionRPC(string key, Player player, SimulationEvent.Type type, float time)
        {
            StartCoroutine(DoInteraction(key, player, type, time));
        }

        private VictimPlace workingPlace;

        public void SetWorkingPlace(VictimPlace place)
        {
            workingPlace = place;
        }

        public VictimPlace WorkingPlace
        {
            get { return workingPlace; }
        }

        /// <summary>
        /// Runs one interaction in up to three stages. First, dialog plays unless the result asks
        /// for the action first. Second, the type-specific action runs along with the handler's key
        /// and type actions, unless the result says to ignore the action. Third, dialog plays
        /// afterwards when the result asked for the action first. The interaction interface stays
        /// disabled for the whole run, and only Tag and Send produce a simulation event.
        /// </summary>
        public IEnumerator DoInteraction(string key, Player player, SimulationEvent.Type type, float time)
        {
            if (this.exitedScene)
            {
                yield break;
            }

            interactionInterface.DisableInteraction();

            SimulationEvent victimInteraction = null;

            // The dialog result is looked up with digits still in the key, but the actions use the
            // key without digits. For example, "Bleeding2" finds the result for "bleeding2" and
            // then acts as "bleeding".
            string modKey = key.ToLower();

            var result = GetInteractResult(modKey);

            modKey = Regex.Replace(modKey, "[0-9]", "");

            bool skipAction = false;

            // The result can change the action. ignoreAction skips the switch and the handler
            // calls, and doADifferentAction replaces the action key with its alternative key in
            // lower case.
            if (result != null)
            {
                if (result.doActionBeforeDialog == false)
                {
                    // An empty response skips both the dialog and its event and lab-report
                    // entries.
                    if (result.response.Length > 0)
                    {
                        yield return interactionInterface.StartDialog(result, player);
                        CallaTixManager.instance.AddSimulationEvent(new DialogEvent(player, this, result.userAction.text, result.response));

                        LabReport.Instance.AddWithTimeStamp("[" + player.NickName + "]:\"" + result.userAction.text + "\" \n[" + this.GetName + "]: Response: \"" + result.response + "\"");

                    }
                }

                if (result.ignoreAction)
                {
                    skipAction = true;
                }
                else if (result.doADifferentAction)
                {
                    modKey = result.alternativeActionKey.ToLower();
                }
            }

            TriageTag newTag;

            if (!skipAction)
            {
                switch (type)
                {

                    case SimulationEvent.Type.Tag:
                        // Tags are parsed from the original key in upper case, not from modKey, so
                        // "red" becomes RED. If parsing fails, an error is logged and the
                        // coroutine ends.
                        if (!Enum.TryParse<TriageTag>(key.ToUpper(), out newTag))
                        {
                            Debug.LogError("string \"" + key + "\" can not be parsed a TriageTag enum");
                            yield break;
                        }
                        InternalSetTag(newTag);
                        // Logged after InternalSetTag, so currentTag already holds the new tag
                        // next to the correct one.
                        LabReport.Instance.AddWithTimeStamp(String.Format("{0} tagged {1} as {2}, correct tag is {3}", player.NickName, GetName, currentTag, correctTag));
                        victimInteraction = new TagEvent(player, this, newTag);
                        break;
                    case SimulationEvent.Type.Treat:
                        // Treatment receives the raw key, with its case and digits unchanged.
                        status.Treat(key);
                        LabReport.Instance.AddWithTimeStamp(player.NickName + " provided treatment [" + key + "] to " + this.GetName);
                        break;
                    case SimulationEvent.Type.EnterObservationMode:

                        // The mode flag makes entering idempotent. The observation object and arm
                        // animation are activated only on the first entry.
                        if (!inObservationMode)
                        {
                            inObservationMode = true;

                            observation.gameObject.SetActive(true);
                            animator.Play("default_arms");
                        }

                        break;
                    case SimulationEvent.Type.ExitObservationMode:
                        if (inObservationMode)
                        {
                            observation.gameObject.SetActive(false);
                            inObservationMode = false;
                        }
                        break;
                    case SimulationEvent.Type.EnterDiagnosisMode:
                        if(!inDiagnosisMode)
                        {
                            inDiagnosisMode = true;

                            // Fades the interact group out and the diagnosis group in over 0.45
                            // seconds, and swaps which group takes input. The exit case below
                            // reverses this.
                            interactionInterface.GetInteractGroup.interactable = false;
                            interactionInterface.GetInteractGroup.LeanAlpha(0f, 0.45f);

                            interactionInterface.GetDiagnosisGroup.interactable = true;
                            interactionInterface.GetDiagnosisGroup.LeanAlpha(1f, 0.45f);
                        }

                        break;
                    case SimulationEvent.Type.ExitDiagnosisMode:
                        if(inDiagnosisMode)
                        {
                            interactionInterface.GetInteractGroup.interactable = true;
                            interactionInterface.GetInteractGroup.LeanAlpha(1f, 0.45f);

                            interactionInterface.GetDiagnosisGroup.interactable = false;
                            interactionInterface.GetDiagnosisGroup.LeanAlpha(0f, 0.45f);

                            inDiagnosisMode = false;
                        }
                        break;
                    case SimulationEvent.Type.ObtainVitals:
                        interactionInterface.RevealVitals();
                        LabReport.Instance.AddWithTimeStamp(player.NickName + " checking " + this.GetName + "'s vitals");
                        break;
                    case SimulationEvent.Type.HideVitals:
                        interactionInterface.HideVitals();
                        break;
                    case SimulationEvent.Type.Exit:
                        this.ExitScene();
                        LabReport.Instance.AddWithTimeStamp(player.NickName + " ended simulation");
                        break;
                    case SimulationEvent.Type.AddDiagnosis:
                        // The ailment is marked diagnosed only when it exists and is flagged as a
                        // diagnosis. The key is still recorded in diagnoses (once) even when no
                        // ailment matches.
                        if (status.ailmentMap.ContainsKey(modKey))
                        {
                            var ailment = status.ailmentMap[modKey];
                            if(ailment != null && ailment.isADiagnosis)
                            {
                                ailment.diagnosed = true;
                            }
                        }

                        if (!diagnoses.Contains(modKey))
                            diagnoses.Add(modKey);
                        break;
                    case SimulationEvent.Type.RemoveDiagnosis:
                        if (status.ailmentMap.ContainsKey(modKey))
                        {
                            var ailment = status.ailmentMap[modKey];
                            if(ailment != null && ailment.isADiagnosis)
                            {
                                ailment.diagnosed = false;
                            }
                        }

                        if (diagnoses.Contains(modKey))
                            diagnoses.Remove(modKey);
                        break;
                    case SimulationEvent.Type.Send:

                        // A victim that cannot move and is tagged GREEN cannot be sent. The user
                        // is notified, no SendEvent is created, and the handler actions below
                        // still run.
                        if (!canMoveOnOwn && currentTag == TriageTag.GREEN)
                        {
                            NotificationManager.Instance.Message(VXRLTranslationHandler.Translate(new VXRLTranslation("mass_casualty_notification_victim_cannot_move")
                            {
                                FallbackText = "This victim cannot move on their own!"
                            }));
                            break;
                        }

                        //establish destination
                        Location location = Location.NONE;

                        // Maps the send key to a destination. An unknown key leaves NONE and the
                        // send still goes ahead. Only "triage" also marks the victim as in
                        // treatment.
                        if (modKey == "ambulance")
                        {
                            location = Location.AMBULANCE;
                        }
                        else if (modKey == "triage")
                        {
                            location = Location.TRIAGE;
                            inTreatment = true;
                        }
                        else if (modKey == "home")
                        {
                            location = Location.HOME;
                        }
                        else if (modKey == "police")
                        {
                            location = Location.LAW_ENFORCEMENT;
                        }

                        // Stored so OnArrived can report the destination and make it
                        // currentLocation.
                        toLocation = location;

                        victimInteraction = new SendEvent(player, this, location);

                        LabReport.Instance.AddWithTimeStamp(String.Format("{0} sent {1} to {2}", player.NickName, GetName, location));

                        // The victim walks only when it can move, is not going to an ambulance and
                        // can follow instructions. Every other send goes through an EMT.
                        if (canMoveOnOwn && location != Location.AMBULANCE && canFollowInstructions == true)
                        {

                            EnableNavigation();

                            animator.SetBool("sitting", false);
                            state = State.TRAVEL;

                            VictimPlace place = null;

                            // The victim leaves its current place before a triage seat is
                            // requested, so the old place is freed either way.
                            if(currentPlace != null)
                            {
                                currentPlace.Remove(this);
                            }

                            // Only triage hands out seats. The other locations use a single
                            // transform from CallaTixManager.
                            if (location == Location.TRIAGE)
                            {
                                // A null seat, whether from a full triage area or a missing
                                // simulation instance, falls back to the manager's transform for
                                // the location.
                                place = SimulationInstance.Instance != null ? SimulationInstance.Instance.GetAvailableSeat(location, this) : null;
                            }

                            Transform goal;

                            if (place != null)
                            {
                                goal = place.transform;
                            }
                            else
                            {
                                goal = CallaTixManager.instance.GetTransformFromLocation(location);
                            }

                            // Only the master client sets the destination; other clients wait for
                            // the networked arrival.
                            if (PhotonNetwork.IsMasterClient)
                            {
                                navigator.SetDestination(goal);
                            }

                            // Victims sent home or to police are reported as exiting the
                            // simulation as soon as they set off, before they arrive.
                            if (location == Location.HOME ||
                                location == Location.LAW_ENFORCEMENT)
                            {
                                if (SimulationInstance.Instance != null)
                                {
                                    SimulationInstance.Instance.VictimExit(this);
                                }
                            }

                            //wait until the victim reaches the location
                            yield return new WaitUntil(() => _arrived);
                            _arrived = false;

                            // Only a seat from the triage area is occupied. Other destinations end
                            // at a transform.
                            if (place != null)
                            {
                                place.Sit(this);
                            }

                            state = State.WAITING;

                            if (location == Location.HOME ||
                                location == Location.LAW_ENFORCEMENT)
                            {
                                ExitScene();
                            }

                            DisableNavigation();
                        }
                        else
                        {
                            // If no EMT is free, the user is notified and the switch ends. The
                            // handler actions and the interface re-enable below still run.
                            workingEMT = SimulationInstance.Instance != null ? SimulationInstance.Instance.GetAvailableEMT() : null;

                            if (workingEMT == null)
                            {
                                NotificationManager.Instance.Message(VXRLTranslationHandler.Translate(new VXRLTranslation("mass_casualty_notification_all_emts_busy")
                                {
                                    FallbackText = "All EMTs are busy!"
                                }));
                                break;
                            }

                            // The EMT carries the victim to the location. The prop and the
                            // animation trigger are chosen by requiresStretcher: "stretcher" when
                            // true, "wheelChair" when false.
                            workingEMT.CallForTransport(this, location);

                            workingEMT.wheelChair.SetActive(!requiresStretcher);
                            workingEMT.stretcher.SetActive(requiresStretcher);

                            var stretcher = requiresStretcher ? "stretcher" : "wheelChair";
                            workingEMT.GetAnimator.SetTrigger(stretcher);

                            _transporting = true;

                            // Suspended until SetTransporting(false) is called. Because Interact
                            // keeps busy set until then, the victim accepts no other local
                            // interaction during the trip.
                            yield return new WaitUntil(() => !_transporting);

                            interactionInterface.EnableInteraction();
                            workingEMT = null;
                        }

                        // currentLocation is the last place OnArrived recorded. On the walking
                        // path that is the destination just reached.
                        switch (currentLocation)
                        {
                            case Location.HOME:
                                break;
                            case Location.TRIAGE:

                                // Arriving at triage switches the victim to the "treatment" dialog
                                // state and observation mode. It hides the initial "triage"
                                // option, shows the "ambulance" option and all posture buttons,
                                // and completes the objective whose index is this victim's
                                // position in the victims list.
                                interactionInterface.ActivateNewState("treatment");
                                observation.gameObject.SetActive(true);

                                dialog.dialogOptionGroupsMap["initial"].victimDialogMap["triage"].button.gameObject.SetActive(false);

                                dialog.dialogOptionGroupsMap["treatment"].victimDialogMap["ambulance"].button.gameObject.SetActive(true);
                                interactionInterface.lieButton.gameObject.SetActive(true);
                                interactionInterface.sitButton.gameObject.SetActive(true);

                                inObservationMode = true;
                                interactionInterface.sitButton.gameObject.SetActive(true);
                                interactionInterface.standButton.gameObject.SetActive(true);
                                interactionInterface.lieButton.gameObject.SetActive(true);

                                animator.Play("default_arms");

                                Int32 count = SimulationInstance.Instance.victims.ToList().IndexOf(this);

                                Debug.Log($"Victim: {this} triage matched with module completion event index: {count}");

                                SimulationInstance.Instance.labReportEventUtility.CompleteObjective(count);

                                break;
                            case Location.AMBULANCE:
                                // Arriving at the ambulance reverses the triage setup: it restores
                                // the "triage" option, hides the "ambulance" option and the
                                // posture buttons, and switches to the "ambulance" state.
                                dialog.dialogOptionGroupsMap["treatment"].victimDialogMap["ambulance"].button.gameObject.SetActive(false);
                                dialog.dialogOptionGroupsMap["initial"].victimDialogMap["triage"].button.gameObject.SetActive(true);

                                interactionInterface.lieButton.gameObject.SetActive(false);
                                interactionInterface.sitButton.gameObject.SetActive(false);
                                interactionInterface.standButton.gameObject.SetActive(false);

                                interactionInterface.ActivateNewState("ambulance");
                                break;
                            default:
                                break;
                        }
                        break;
                    case SimulationEvent.Type.Assess:
                        break;

                    case SimulationEvent.Type.Global:
                        break;

                }

                // Runs for every type that was not skipped, including types with no case here,
                // such as Talk. It uses the key without digits, or the alternative key.
                interactionHandler.TryPerformAction(modKey);
                interactionHandler.TryPerformSimulationAction(type);
            }

            if (result != null && result.doActionBeforeDialog == true)
            {
                if (result.response.Length > 0)
                {
                    yield return interactionInterface.StartDialog(result, player);
                    CallaTixManager.instance.AddSimulationEvent(new DialogEvent(player, this, result.userAction.text, result.response));

                    LabReport.Instance.AddWithTimeStamp("[" + player.NickName + "]:\"" + result.userAction.text + "\" \n[" + this.GetName + "]: Response: \"" + result.response + "\"");

                }
            }

            // The event is stamped with the initiator's time, so each client logs the same time.
            // When no Tag or Send event was created, null is passed on.
            if (victimInteraction != null)
            {
                victimInteraction.timeStamp = time;
            }

            interactionInterface.EnableInteraction();
            CallaTixManager.instance.AddSimulationEvent(victimInteraction);

        }

        /// <summary>
        /// Called through the networked navigator's arrival event. It stops travel, logs an
        /// ArriveEvent for the local player at the current sim time, and then releases the waiting
        /// Send. It moves toLocation into currentLocation and resets toLocation to NONE.
        /// </summary>
        public void OnArrived()
        {
            interactionHandler.StopTravel();
            var arrivalEvent = new ArriveEvent(PhotonNetwork.LocalPlayer, this, toLocation);
            arrivalEvent.timeStamp = SimulationInstance.Instance != null ? SimulationInstance.Instance.GetCurrentSimTime : -1f;
            CallaTixManager.instance.AddSimulationEvent(arrivalEvent);
            _arrived = true;
            currentLocation = toLocation;
            toLocation = Location.NONE;
        }

        /// <summary>
        /// These wrappers run an interaction for the local player with a fixed event type.
        /// GlobalEvent passes no player.
        /// </summary>
        public void Talk(string key)
        {
            Interact(key, PhotonNetwork.LocalPlayer, SimulationEvent.Type.Talk);
        }

        public void Send(string key)
        {
            Interact(key, PhotonNetwork.LocalPlayer, SimulationEvent.Type.Send);
        }

        public void Treat(string key)
        {
            Interact(key, PhotonNetwork.LocalPlayer, SimulationEvent.Type.Treat);
        }

        public void AddDiagnosis(string key)
        {
            Interact(key, PhotonNetwork.LocalPlayer, SimulationEvent.Type.AddDiagnosis);
        }

        public void RemoveDiagnosis(string key)
        {
            Interact(key, PhotonNetwork.LocalPlayer, SimulationEvent.Type.RemoveDiagnosis);
        }

        public void GlobalEvent(string key)
        {
            Interact(key, null, SimulationEvent.Type.Global);
        }

        public void ShowVitals()
        {
            Interact("", SimulationEvent.Type.ObtainVitals);
        }

        public void HideVitals()
        {
            Interact("", SimulationEvent.Type.HideVitals);
        }

        /// <summary>
        /// Credits the interaction to the local player.
        /// </summary>
        public void Interact(string key, SimulationEvent.Type type)
        {
            Interact(key, PhotonNetwork.LocalPlayer, type);
        }

        public void EnterObservation()
        {
            Interact("", SimulationEvent.Type.EnterObservationMode);
        }

        public void ExitObservation()
        {
            Interact("", SimulationEvent.Type.ExitObservationMode);
        }

        /// <summary>
        /// true enters diagnosis mode and false leaves it; both go through the busy-checked
        /// Interact.
        /// </summary>
        public void ToggleDiagnosis(bool val)
        {
            if(val)
            {
                Interact("", SimulationEvent.Type.EnterDiagnosisMode);
            }
            else
            {
                Interact("", SimulationEvent.Type.ExitDiagnosisMode);
            }
        }

        /// <summary>
        /// Runs an interaction credited to the given player rather than the local one.
        /// </summary>
        public void InteractRPC(string key, Player player, SimulationEvent.Type type)
        {
            Interact(key, player, type);
        }

        /// <summary>
        /// The tag name, such as "red" or "none", is parsed case-insensitively in DoInteraction.
        /// </summary>
        public void SetTag(string tag)
        {
            Interact(tag, SimulationEvent.Type.Tag);
        }

        /// <summary>
        /// Applying the current tag again fires only onTagNoChange, with no visual change. A new
        /// tag shows the tag renderer with a half-transparent tint and gives both wristbands the
        /// manager's material for that tag. NONE hides the renderer, gives the wristbands the red
        /// material and fires onTagRemove instead of onTagChange.
        /// </summary>
        private void InternalSetTag(TriageTag tag)
        {
            if (tag == currentTag)
            {
                tagEvents.onTagNoChange?.Invoke();
                return;
            }

            tagRenderer.gameObject.SetActive(true);

            Material currentTagColor = null;

            switch (tag)
            {
                case TriageTag.BLACK:
                    tagRenderer.material.color = new Color(0f, 0f, 0f, 0.5f);
                    currentTagColor = CallaTixManager.instance.blackTriageTagMat;
                    break;
                case TriageTag.GREEN:
                    tagRenderer.material.color = new Color(0f, 1f, 0f, 0.5f);
                    currentTagColor = CallaTixManager.instance.greenTriageTagMat;
                    break;
                case TriageTag.YELLOW:
                    tagRenderer.material.color = new Color(1f, 1f, 0f, 0.5f);
                    currentTagColor = CallaTixManager.instance.yellowTriageTagMat;
                    break;
                case TriageTag.RED:
                    tagRenderer.material.color = new Color(1f, 0f, 0f, 0.5f);
                    currentTagColor = CallaTixManager.instance.redTriageTagMat;
                    break;
                case TriageTag.NONE:
                    currentTagColor = CallaTixManager.instance.redTriageTagMat;
                    tagRenderer.gameObject.SetActive(false);
                    tagEvents.onTagRemove?.Invoke();
                    break;
            }

            leftWristBand.material = currentTagColor;
            rightWristBand.material = currentTagColor;

            currentTag = tag;

            if (tag != TriageTag.NONE)
            {
                tagEvents.onTagChange?.Invoke(tag);
            }
        }

        /// <summary>
        /// Only the current owner grants transfer, and only while the victim is not busy, so an
        /// interaction in progress keeps its owner.
        /// </summary>
        public void OnOwnershipRequest(PhotonView targetView, Player requestingPlayer)
        {
            if (!targetView.IsMine) return;

            if (this.busy == true) return;

            photonView.TransferOwnership(requestingPlayer);
        }

        public void OnOwnershipTransfered(PhotonView targetView, Player previousOwner)
        {
        }

        public void OnOwnershipTransferFailed(PhotonView targetView, Player senderOfFailedRequest)
        {
        }

        public enum State
        {
            WAITING,
            TRAVEL,
            RETURN_TO_WAITING
        }

        /// <summary>
        /// Set to TRAVEL while walking to a destination and back to WAITING on arrival.
        /// </summary>
        private State state = State.WAITING;

        public State GetState
        {
            get { return state; }
        }

        public void SetCurrentPlace(VictimPlace newPlace)
        {
            currentPlace = newPlace;
        }

        public UnityEvent onAttentionOnLocal;
        public UnityEvent onAttentionAwayFromLocal;
        public UnityEvent onNoAttention;

        private EMT workingEMT;

        /// <summary>
        /// Holds -1 until ExitScene records the sim time, or when no simulation instance existed.
        /// </summary>
        public float ExitSceneTime
        { get { return exitSceneTime; } }

        private float exitSceneTime = -1f;

        /// <summary>
        /// Once called, DoInteraction ignores later interactions. It hides the renderers and
        /// notifies the simulation, and sets sentOnAmbulance when the last arrival was the
        /// ambulance. It then records the exit time and moves the victim to (1000, 0, 1000).
        /// </summary>
        private void ExitScene()
        {
            exitedScene = true;
            controlChildRenderers.DisableRenderers();
            SimulationInstance.Instance?.VictimExit(this);
            if (currentLocation == Location.AMBULANCE)
            {
                sentOnAmbulance = true;
            }

            exitSceneTime = SimulationInstance.Instance != null ? SimulationInstance.Instance.GetCurrentSimTime : -1f;
            transform.position = new Vector3(1000, 0, 1000);
        }

        /// <summary>
        /// Set by the "emtFail" and "placeFail" telegrams. Nothing here clears them.
        /// </summary>
        public bool emtFail = false;
        public bool placeFail = false;

        public void ToggleRenderers(bool val)
        {
            if(val)
            {
                controlChildRenderers.EnableRenderers();
            }
            else
            {
                controlChildRenderers.DisableRenderers();
            }
        }

        private void EMTFail()
        {
            emtFail = true;
        }

        public void PlaceFail()
        {
            placeFail = true;
        }

        /// <summary>
        /// Receives the state a late joiner needs. An exited victim replays ExitScene. Otherwise
        /// the victim is restored to its place through the static view-ID map in the recorded
        /// posture, and inObservationMode is cleared first so the replayed enter is not skipped by
        /// its guard. Finally the tag is replayed as a Tag interaction credited to the master
        /// client.
        /// </summary>
        private void UpdateVictimForNewPlayer(string tag, bool exitedScene, bool inTreatment, bool inObservationMode, int placeViewId = -1, int placeType = 0)
        {
            this.exitedScene = exitedScene;

            if (exitedScene)
            {
                ExitScene();
            }
            else
            {
                if (VictimPlace.mapViewToSeat.ContainsKey(placeViewId))
                {
                    currentPlace = VictimPlace.mapViewToSeat[placeViewId];
                    switch((VictimPlace.Type)placeType)
                    {
                        case VictimPlace.Type.Lay:
                            currentPlace.Lay(this);
                            break;
                        case VictimPlace.Type.Sit:
                            currentPlace.Sit(this);
                            break;
                        case VictimPlace.Type.Stand:
                            currentPlace.Stand(this);
                            break;
                    }
                }
                this.inTreatment = inTreatment;
                this.inObservationMode = false;

                if(inObservationMode)
                {
                    DoInteractionRPC("", null, SimulationEvent.Type.EnterObservationMode, 0f);
                }

                if(inTreatment)
                {
                    interactionInterface.ActivateNewState("treatment");
                }

                Debug.Log($"updating victim {dialog.firstName} {dialog.lastName} from existing room: tag = {tag}, exitedScene = {exitedScene}, inTreatment = {inTreatment}, inObservation = {inObservationMode} placeViewId = {placeViewId}");
                StartCoroutine(DoInteraction(tag, PhotonNetwork.MasterClient, SimulationEvent.Type.Tag, Time.time));
            }
        }

        /// <summary>
        /// Only the master client answers. A victim with no place sends a view ID of -1 and the Sit
        /// posture. The argument order must match UpdateVictimForNewPlayer.
        /// </summary>
        internal void InitForOtherPlayer(Player newPlayer)
        {
            if (PhotonNetwork.IsMasterClient)
            {
                var victimPlaceType = VictimPlace.Type.Sit;

                if(currentPlace != null)
                {
                    victimPlaceType = currentPlace.type;
                }
                photonView.SendTelegram("updateVictimForNewPlayer", newPlayer, 
                    currentTag.ToString(), 
                    exitedScene, 
                    inTreatment, 
                    inObservationMode,
                    currentPlace == null ? -1 : currentPlace.GetPhotonViewID,
                    victimPlaceType);
            }
        }
    }
}
