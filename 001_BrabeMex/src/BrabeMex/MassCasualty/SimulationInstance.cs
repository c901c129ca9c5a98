/*
 * Runs the shared state of one mass-casualty scene: victim and seat lists, the simulation clock,
 * ambulance dispatch and the grading view at the end. Scene actions such as sending the ambulance
 * or picking a grading victim go out as Photon telegrams, and the handlers wired in LazyRegister
 * apply them on every client. Victims leave through VictimExit, which records their exit order and
 * lab report objective; the last exit triggers SimulationComplete. The master client brings late
 * joiners up to date with the running state and clock.
 */
namespace BrabeMex.MassCasualty
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using NaughtyAttributes;
  using Photon.Pun;
  using Photon.Realtime;
  using RootMotion.FinalIK;
  using CallaTixFramework;
  using TelegramSystem;
  using UnityEngine;
  using UnityEngine.Events;

  public class SimulationInstance : MonoBehaviourPunCallbacks, ILazyTelegram
  {
    //===========================================================================
    public static SimulationInstance Instance;

    public LabReportEventUtility labReportEventUtility;
    //===========================================================================

    public VictimPlace yellowAmbulanceSeat;

    /// <summary>
    /// Seats offered by GetAvailableSeat to RED-tagged victims outside the ambulance.
    /// </summary>
    public List<VictimPlace> primaryTriageSeats = new List<VictimPlace>();
    /// <summary>
    /// Seats offered to any victim outside the ambulance that is not tagged RED.
    /// </summary>
    public List<VictimPlace> secondaryTriageSeats = new List<VictimPlace>();
    /// <summary>
    /// Indexed directly as [0] and [1] by the ambulance methods, so it must hold at least two
    /// seats.
    /// </summary>
    public List<VictimPlace> ambulanceSeats = new List<VictimPlace>();

    public Dictionary<int, VictimPlace> placeMap = new Dictionary<int, VictimPlace>();
    public Dictionary<int, EMT> emtMap = new Dictionary<int, EMT>();
    public Dictionary<int, Victim> victimMap = new Dictionary<int, Victim>();

    public Victim[] victims;
    public Ambulance ambulance;
    [SerializeField] private Animator ambulanceAnim;

    // Events
    public UnityEvent<int> onSecondUpdate = new UnityEvent<int>();

    //===========================================================================
    public float GetCurrentSimTime => simTime;

    /// <summary>
    /// Seconds of simulation run so far; it only advances in Update while inSimulation is true.
    /// </summary>
    private float simTime = 0;
    private bool inSimulation = false;

    public bool InSimulation => inSimulation;
    //===========================================================================
    public List<EMT> emts = new List<EMT>();

    //===========================================================================
    public List<Victim> victimsLeft = new List<Victim>();

    [SerializeField] private List<Victim> victimOrder = new List<Victim>();
    /// <summary>
    /// Expected rank of each victim needing an ambulance, filled once in Awake; victims not needing
    /// one have no entry.
    /// </summary>
    public Dictionary<Victim, int> trueVictimPriorityOrder = new Dictionary<Victim, int>();
    /// <summary>
    /// Rank in which the users actually got ambulance victims out, filled by VictimExit using
    /// currentVictimOrder.
    /// </summary>
    public Dictionary<Victim, int> userVictimPriorityOrder = new Dictionary<Victim, int>();
    private int currentVictimOrder = 1; // starts at one

    [SerializeField] private Transform gradeVictimsStartPlace;
    [SerializeField] private TMPro.TextMeshProUGUI tmpSelectGradeVictim;

    //===========================================================================
    public UnityEvent onSimulationStart;
    public UnityEvent onSimulationFinish;

    //==========================================================================

    public static int totalAmbulanceTrips = 0;

    //===========================================================================
    private void Awake()
    {
      Instance = this;
      // victimsLeft starts as a copy of every victim, and VictimExit removes them one by one.
      victimsLeft = victims.ToList();

      int prioritySetIndex = 1; // one indexed

      // Only victims needing an ambulance get a rank, in victimOrder order. For A (no), B (yes), C
      // (yes), B gets 1 and C gets 2. A victim listed twice would make Dictionary.Add throw.
      for (int i = 0; i < victimOrder.Count; i++)
      {
        if (victimOrder[i].requiresAmbulance)
        {
          trueVictimPriorityOrder.Add(victimOrder[i], prioritySetIndex++);
        }
      }

      if (labReportEventUtility == null)
      {
        labReportEventUtility = FindAnyObjectByType<LabReportEventUtility>();
      }
    }

    public void InternalBeginSimulation()
    {
      // Starts the clock again without resetting simTime, so it also resumes after Pause.
      inSimulation = true;

      // Begin incident?
      onSimulationStart?.Invoke();
    }

    public void Pause()
    {
      inSimulation = false;
    }

    public void AllWalkToTent()
    {
      NotificationManager.Instance.Message("\"Everybody who can walk, please move to the tents!\"");

      foreach (Victim victim in victims)
      {
        if (victim.canMoveOnOwn && victim.canFollowInstructions)
        {
          // Only victims that can both move and follow instructions get the TRIAGE interaction,
          // sent as the local player.
          victim.Interact("TRIAGE", PhotonNetwork.LocalPlayer, SimulationEvent.Type.Send);
        }
      }
    }

    public EMT GetAvailableEMT()
    {
      EMT available = null;

      // Returns the first EMT in list order that is not busy, or null when all are busy or the
      // list is empty.
      foreach (EMT EMT in emts)
      {
        if (!EMT.Busy)
        {
          available = EMT;
          break;
        }
      }

      return available;
    }

    /// <summary>
    /// Returns null for NONE or a busy ambulance. Otherwise it picks the seat list by location and
    /// tag and marks the chosen seat occupied by the victim before returning it, so a non-null
    /// result is already reserved.
    /// </summary>
    public VictimPlace GetAvailableSeat(Location location, Victim victim)
    {
      if (location == Location.NONE)
      {
        return null;
      }

      // Current list to pull from
      List<VictimPlace> currentPlaceHolders;
      VictimPlace available = null;

      //-- Custom Case for Yellow Seat
      bool isDangerYellow = false;

      if (location == Location.AMBULANCE)
      {
        if (ambulance.Busy)
        {
          return null;
        }

        currentPlaceHolders = ambulanceSeats;

        // Seat yellow in special location 
        if ((victim.CurrentTag == TriageTag.YELLOW || victim.CurrentTag == TriageTag.GREEN) && !yellowAmbulanceSeat.Occupied)
          available = yellowAmbulanceSeat;
      }
      else if (victim.CurrentTag == TriageTag.RED)
      {
        currentPlaceHolders = primaryTriageSeats;
      }
      else
      {
        currentPlaceHolders = secondaryTriageSeats;
      }

      if (available == null)
      {
        if (!isDangerYellow || victim.CurrentTag == TriageTag.RED && location == Location.AMBULANCE || location != Location.AMBULANCE)
        {
          // Takes the first seat that is either free or already held by this same victim. Asking
          // again for a seated victim can therefore return a different, earlier free seat.
          foreach (VictimPlace placeHolder in currentPlaceHolders)
          {
            if (!placeHolder.Occupied)
            {
              available = placeHolder;
              break;
            }

            if (placeHolder.GetOccupant == victim)
            {
              available = placeHolder;
              break;
            }
          }
        }
      }

      if (available != null)
      {
        available.SetOccupied(victim);
      }

      return available;
    }

    /// <summary>
    /// Runs on every client through the "sendAmbulance" telegram. Each client calls ambulance.Send
    /// and adds one to its own totalAmbulanceTrips.
    /// </summary>
    private void SendAmbulanceRPC()
    {
      Victim ambulanceLeft = ambulanceSeats[0].GetVictim;
      Victim ambulanceRight = ambulanceSeats[1].GetVictim;
      Victim ambulanceYellow = yellowAmbulanceSeat.GetVictim;

      bool isAmLeft = ambulanceLeft != null; // isSpotAvailable or isPlaceTaken=!isSpotAvailable Left Ambulance.

      bool isAmRight = ambulanceRight != null; // isSpotAvailable or isPlaceTaken=!isSpotAvailable Right Ambulance.

      bool isAmYellow = ambulanceYellow != null; // isSpotAvailable or isPlaceTaken=!isSpotAvailable Yellow Ambulance. 

      string msg = "";

      if (!isAmLeft && !isAmRight && !ambulanceYellow)
      {
        msg += "The ambulance won't leave yet; It has no one aboard!\n\n";
      }

      // If any victim is in the ambulance, send it off
      if (isAmLeft || isAmRight || isAmYellow)
      {
        ambulance.Send();
        totalAmbulanceTrips++;
      }
      else
      {
        msg += "The ambulance can still fit";

        // Red tags
        if (isAmLeft ^ isAmRight)
        {
          msg += " one more <b><color=#ff0000>RED</color></b> tagged patient";
        }
        else if (!isAmLeft && !isAmRight)
        {
          msg += " two more <b><color=#ff0000>RED</color></b> tagged patients";
        }

        if (!isAmYellow)
        {
          if (!isAmLeft || !isAmRight)
            msg += " and";

          msg += " one <b><color=#ffff00>YELLOW</color></b> tagged patient";
        }

        msg += ".";
      }

      if (msg.Length > 0)
      {
        NotificationManager.Instance.Message(msg);
      }
    }

    /// <summary>
    /// Checks locally that no seated victim is still busy boarding and the ambulance is present
    /// before broadcasting the send. AllBuffered also replays it to players who join later.
    /// </summary>
    public void SendAmbulance()
    {
      Victim victimInAmbulanceLeft = ambulanceSeats[0].GetVictim;
      Victim victimInAmbulanceRight = ambulanceSeats[1].GetVictim;
      Victim victimInAmbulanceYellow = yellowAmbulanceSeat.GetVictim; // Yellow Seat

      bool isVictimInAmbulanceLeftBusy = false;
      if (victimInAmbulanceLeft != null)
      {
        isVictimInAmbulanceLeftBusy = victimInAmbulanceLeft.Busy;
      }

      bool isVictimInAmbulanceRightBusy = false;
      if (victimInAmbulanceRight != null)
      {
        isVictimInAmbulanceRightBusy = victimInAmbulanceRight.Busy;
      }

      bool isVictimInAmbulanceYellowBusy = false;
      if (victimInAmbulanceYellow != null)
      {
        isVictimInAmbulanceYellowBusy = victimInAmbulanceYellow.Busy;
      }

      if (isVictimInAmbulanceLeftBusy || isVictimInAmbulanceRightBusy || isVictimInAmbulanceYellowBusy)
      {
        NotificationManager.Instance.Message("Can't send ambulance yet, we are attempting to board more patients!");
        return;
      }

      if (ambulance.Busy)
      {
        NotificationManager.Instance.Message("The ambulance is gone! You will have to wait for it to return.");
        return;
      }

      photonView.SendTelegram("sendAmbulance", RpcTarget.AllBuffered);
    }

    /// <summary>
    /// Hides the occupants of the first two ambulance seats only; the yellow seat is not read here.
    /// </summary>
    public void DisablePatientRendererInAmbulance()
    {
      Victim victimInAmbulance1 = ambulanceSeats[0]?.GetVictim;
      if (victimInAmbulance1)
        victimInAmbulance1.ToggleRenderers(false);

      Victim victimInAmbulance2 = ambulanceSeats[1]?.GetVictim;
      if (victimInAmbulance2)
        victimInAmbulance2.ToggleRenderers(false);
    }

    public void AmbulanceLeave()
    {

    }

    /// <summary>
    /// The Contains guard means a second exit of the same victim does nothing, so
    /// userVictimPriorityOrder.Add cannot see a duplicate key.
    /// </summary>
    public void VictimExit(Victim victim)
    {
      if (!victimsLeft.Contains(victim)) return;

      victimsLeft.Remove(victim);

      if (victim.requiresAmbulance)
      {
        userVictimPriorityOrder.Add(victim, currentVictimOrder++);
      }

      // Objective numbers are offset by the victim count. With 5 victims, the victim at index 2
      // maps to objective 7.
      int objectiveIndex = victims.ToList().IndexOf(victim) + victims.Length;

      Debug.Log($"Victim {victim.gameObject.name} exit matched with objective index: {objectiveIndex}");

      // Mark objective to lab report handler
      labReportEventUtility.CompleteObjective(objectiveIndex);

      Debug.Log("victims left: " + victimsLeft.Count);

      if (victimsLeft.Count == 0)
      {
        SimulationComplete();
      }
    }

    [Button]
    public void SimulationComplete()
    {
      Debug.Log("Simulation Complete");

      // Send out simulation complete
      onSimulationFinish?.Invoke();

      // Every victim is frozen and parked 20 units below the grading spot, with navigation,
      // animation, interaction and look-at IK turned off.
      for (int i = 0; i < victims.Length; i++)
      {
        Victim victim = victims[i];

        victim.GetComponentInChildren<LookAtIK>().enabled = false;

        victim.gameObject.transform.position = gradeVictimsStartPlace.position + new Vector3(0, -20f, 0);
        victim.gameObject.transform.rotation = gradeVictimsStartPlace.rotation;

        victim.ToggleRenderers(true);

        victim.GetInterface.DisableInteraction();
        victim.enabled = false;
        victim.SetBusy(true);
        victim.DisableNavigation();

        if (victim.Navigator.Wander != null)
          victim.Navigator.Wander.enabled = false;

        victim.GetAnimator.enabled = false;
        victim.GetInterface.HideName();
      }

      // The first victim is raised to the grading spot as the initial one shown.
      victims[0].gameObject.transform.position = gradeVictimsStartPlace.position;

      NotificationManager.Instance.Message("Everybody has left the scene. Simulation complete!");

      // Autograde simulation
      GradeSystem.Instance.Grade();

      CallaTixManager.instance.CompleteSim();

      inSimulation = false;
    }

    /// <summary>
    /// Wraps around the victims array. With 5 victims, going back from index 0 gives 4, and going
    /// forward from 4 gives 0. The change goes to all clients as a telegram.
    /// </summary>
    public void SelectNextVictim(bool previous)
    {
      int newIndex = 0;

      if (previous)
      {
        newIndex = selectedGradingVictim - 1;

        if (newIndex < 0)
        {
          newIndex = victims.Length - 1;
        }
      }
      else
      {
        newIndex = selectedGradingVictim + 1;

        if (newIndex >= victims.Length)
        {
          newIndex = 0;
        }
      }

      photonView.SendTelegram("selectGradingVictim", RpcTarget.All, newIndex);
    }

    private int selectedGradingVictim;

    /// <summary>
    /// Sinks the shown victim 20 units, raises the chosen one and updates the counter label. Index
    /// 4 of 5 shows "5/5".
    /// </summary>
    private void SelectGradingVictim(int index)
    {
      // Move out old
      victims[selectedGradingVictim].gameObject.transform.position = gradeVictimsStartPlace.position + new Vector3(0, -20f, 0);

      victims[index].gameObject.transform.position = gradeVictimsStartPlace.position + new Vector3(0, 0f, 0);

      selectedGradingVictim = index;

      tmpSelectGradeVictim.text = $"{(selectedGradingVictim + 1)}/{victims.Length}";
    }

    private int lastSecond; // Cached value to avoid redundant second updates

    /// <summary>
    /// lastSecond starts at 0, so second 0 never fires and the first event is second 1. After a
    /// sync to simTime 12.4, the next frame fires second 12 once.
    /// </summary>
    private void Update()
    {
      if (inSimulation)
      {
        simTime += Time.deltaTime;

        int currentSecond = Mathf.FloorToInt(simTime);

        if (currentSecond != lastSecond)
        {
          onSecondUpdate?.Invoke(currentSecond);
        }

        lastSecond = currentSecond;
      }
    }

    /// <summary>
    /// Every client shows the join message. Only the master client sends the clock state to the
    /// newcomer and has each victim initialize for that player.
    /// </summary>
    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
      NotificationManager.Instance.Message($"{newPlayer.NickName} has entered the simulation.");
      LabReport.Instance.AddWithTimeStamp($"{newPlayer.NickName} has entered the room.");

      if (!PhotonNetwork.IsMasterClient)
        return;

      photonView.SendTelegram("syncIncident", newPlayer, inSimulation, simTime);

      foreach (Victim victim in victims)
      {
        victim.InitForOtherPlayer(newPlayer);
      }
    }

    public bool RedTagsLeft()
    {
      bool tagsLeft = false;

      foreach (Victim victim in victimsLeft)
      {
        // Checks CorrectTag, not the tag users gave. The result is true if any remaining victim
        // who should be RED is not in an ambulance seat.
        tagsLeft |= victim.CorrectTag == TriageTag.RED && !IsAmbulancePlace(victim.CurrentPlace);

        if (tagsLeft)
          break;
      }

      return tagsLeft;
    }

    public bool YellowTagsLeft()
    {
      bool tagsLeft = false;

      foreach (Victim victim in victimsLeft)
      {
        tagsLeft |= victim.CorrectTag == TriageTag.YELLOW && !IsAmbulancePlace(victim.CurrentPlace);

        if (tagsLeft)
          break;
      }

      return tagsLeft;
    }

    public bool IsAmbulancePlace(VictimPlace place)
    {
      return place == ambulanceSeats[0] || place == ambulanceSeats[1] || place == yellowAmbulanceSeat;
    }

    #region RPCS

    /// <summary>
    /// The names registered here must match the strings passed to SendTelegram above.
    /// </summary>
    public void LazyRegister()
    {
      Telegram.Register("syncIncident", photonView, new Action<bool, float>(SyncIncidentRPC));
      Telegram.Register("sendAmbulance", photonView, new Action(SendAmbulanceRPC));
      Telegram.Register("selectGradingVictim", photonView, new Action<int>(SelectGradingVictim));
    }

    /// <summary>
    /// Runs onSimulationStart on the joining client so its listeners match the running scene, then
    /// adopts the master's clock.
    /// </summary>
    private void SyncIncidentRPC(bool _inSimulation, float _simTime)
    {
      inSimulation = _inSimulation;

      if (inSimulation)
        onSimulationStart?.Invoke();

      simTime = _simTime;
    }
    #endregion

    /// <summary>
    /// Returns -1 for victims without a rank, which covers every victim that does not need an
    /// ambulance.
    /// </summary>
    public int GetCorrectAmbulanceTripForVictim(Victim victim)
    {
      if (!trueVictimPriorityOrder.ContainsKey(victim))
        return -1;

      // Ranks are grouped in threes per trip. Ranks 1 to 3 give trip 1, ranks 4 to 6 give trip 2,
      // and so on.
      return (((trueVictimPriorityOrder[victim] - 1) / 3) + 1); // For whatever reason we need to add one here
    }
  }
}
