/*
 * Coordinates a networked triage simulation: it starts it, ends it, moves players between intro,
 * simulation and grading portals, formats simulation events into log lines, and maps scene
 * transforms to Location values and back. The master client drives the transitions.
 * BeginSimulation and CompleteSim broadcast named telegrams over this object's PhotonView.
 * LazyRegister binds those names to SyncGroup and EnterGrading, which then run on every client.
 * Calls that act on the simulation go through SimulationInstance.Instance and do nothing when no
 * instance exists. SyncGroup is the exception and uses the serialized reference instead.
 */
using System;
using System.Collections.Generic;
using CW.Common;
using Photon.Pun;
using TelegramSystem;
using Photon.Realtime;
using Telegram = TelegramSystem.Telegram;
using UnityEngine;
using UnityEngine.Serialization;

namespace BrabeMex.MassCasualty
{
    /// <summary>
    /// The PhotonView is needed because telegram registration and sending both go through
    /// photonView.
    /// </summary>
    [RequireComponent(typeof(PhotonView))]
    public class CallaTixManager : MonoBehaviourPunCallbacks, TelegramSystem.ILazyTelegram
    {
        /// <summary>
        /// SyncGroup uses this serialized reference directly rather than
        /// SimulationInstance.Instance, so it must be assigned in the scene.
        /// </summary>
        [SerializeField] private SimulationInstance simulationInstance;
        /// <summary>
        /// Assigned in Awake, so if several managers exist, the one that woke last is kept.
        /// </summary>
        public static CallaTixManager instance;
        public VXRLTelePortal portalToSim;
        public VXRLTelePortal portalToIntro;
        public VXRLTelePortal portalToGrading;
        [SerializeField] private Transform waitingArea;
        public Material redTriageTagMat;
        public Material yellowTriageTagMat;
        public Material blackTriageTagMat;
        public Material greenTriageTagMat;

        /// <summary>
        /// These five transforms are the destinations that GetLocationFromTransform and
        /// GetTransformFromLocation pair with Location values.
        /// </summary>
        [SerializeField] private Transform triageEnterLocation;
        [SerializeField] private Transform ambulanceEnterLocation;
        [SerializeField] private Transform exitAreaLocation;
        [SerializeField] private Transform emtAreaLocation;
        [SerializeField] private Transform lawEnforcementLocation;
        
        /// <summary>
        /// AddSimulationEvent appends to this list and nothing in this class removes entries, so it
        /// grows for the manager's lifetime.
        /// </summary>
        private List<SimulationEvent> eventLog = new List<SimulationEvent>();
        
        public static CallaTixManager Instance
        {
            get
            {
                // Before Awake has run, this falls back to a scene search on every access, because
                // the search result is not stored in the field.
                return instance != null ? instance : FindFirstObjectByType<CallaTixManager>();
            }
        }

        private void Awake()
        {
            instance = this;
        }


        public override void OnJoinedRoom()
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                if(SimulationInstance.Instance == null) 
                    return;
            }
        }

        /// <summary>
        /// Only the master starts the simulation, so one broadcast goes out however many players
        /// pass through the portal.
        /// </summary>
        public void OnTeleportToSim()
        {
            Debug.Log("Teleport To Sim");
            if (!PhotonNetwork.IsMasterClient) return;
            BeginSimulation();
            
        }

        /// <summary>
        /// Master only, and only while a simulation is running. PhotonNetwork.Destroy removes the
        /// networked simulation object on all clients, and then the simulation portal is shown
        /// again.
        /// </summary>
        public void OnTeleportToIntro()
        {
            Debug.Log("Teleport To Intro");
            if (!PhotonNetwork.IsMasterClient) return;
            if(SimulationInstance.Instance == null)
                return;
    
            if(!SimulationInstance.Instance.InSimulation)
                return;
            
            PhotonNetwork.Destroy(SimulationInstance.Instance.photonView);

            if(PhotonNetwork.IsMasterClient)
                portalToSim.gameObject.SetActive(true);
            else
                portalToSim.gameObject.SetActive(false);
        }

        /// <summary>
        /// These names must match the strings passed to SendTelegram in BeginSimulation and
        /// CompleteSim, or the broadcasts reach no handler.
        /// </summary>
        public void LazyRegister()
        {
            Telegram.Register("sync_group", photonView, SyncGroup);
            Telegram.Register("enter_grading", photonView, EnterGrading);
        }

        /// <summary>
        /// Runs on every client when "sync_group" arrives. BeginSimulation only ever sends true, so
        /// the false branch runs only if some other sender passes false. With true, every client
        /// starts its local simulation and non-master clients call SkipTriggerTeleport on the
        /// simulation portal. With false, clients go through the intro portal and the simulation
        /// portal is hidden.
        /// </summary>
        void SyncGroup(bool inSim)
        {
            if (inSim)
            {
                LabReport.Instance.AddWithTimeStamp("Beginning simulation...");
                simulationInstance.InternalBeginSimulation();
                if(!PhotonNetwork.IsMasterClient)
                    portalToSim.SkipTriggerTeleport();
            }
            else
            {
                portalToIntro.SkipTriggerTeleport();
                portalToSim.gameObject.SetActive(false);
            }
        }

        public void AllWalkToTent()
        {
            SimulationInstance.Instance?.AllWalkToTent();
            
        }   
        
        public void SendAmbulance()
        {
            SimulationInstance.Instance?.SendAmbulance();
        }

        void BeginSimulation()
        {
            if (!PhotonNetwork.IsMasterClient) return;
            // RpcTarget.All includes the master itself, so the master also runs SyncGroup(true).
            photonView.SendTelegram("sync_group", RpcTarget.All, true);
        }

        /// <summary>
        /// Master only, and only while a simulation is running. It hands control to the piloting
        /// component by module name and does not touch the simulation object itself.
        /// </summary>
        public void EndSimulation()
        {
            if (!PhotonNetwork.IsMasterClient) return;
            if (SimulationInstance.Instance == null)
                return;
    
            if (!SimulationInstance.Instance.InSimulation)
                return;
            
            Debug.Log("Exit Sim");
            
            FindAnyObjectByType<InRoomPiloting>().PilotToModule("RALDERO-MASSTRIAGE");
        }

        /// <summary>
        /// Unlike BeginSimulation, this has no master check, and it uses Photon's buffered target
        /// so the message is also delivered to clients that join afterwards.
        /// </summary>
        public void CompleteSim()
        {
            photonView.SendTelegram("enter_grading", RpcTarget.AllBuffered);
        }

        /// <summary>
        /// A client with no simulation instance neither completes it nor goes through the grading
        /// portal.
        /// </summary>
        void EnterGrading()
        {
            if(SimulationInstance.Instance != null)
            {
                SimulationInstance.Instance.SimulationComplete();
                portalToGrading.SkipTriggerTeleport();
            }
        }

        /// <summary>
        /// Null events are ignored. Every other event is stored, then turned into a single log line
        /// prefixed with minutes and seconds.
        /// </summary>
        public void AddSimulationEvent(SimulationEvent simEvent)
        {
            if (simEvent == null) return;
            eventLog.Add(simEvent);
            
            // timeStamp is read as seconds, for example 125.7 gives TotalMinutes 2.095, cast to 2,
            // and Seconds 5, producing "[02:05]". Minutes are not wrapped at 60, so 3700 seconds
            // prints "[61:40]".
            TimeSpan ts = TimeSpan.FromSeconds(simEvent.timeStamp);
            string msg = $"[{string.Format("{0:00}:{1:00}", (int)ts.TotalMinutes, ts.Seconds)}]";

            // The cast in each case relies on the type field matching the subclass, which the
            // subclass constructors set. Types without a case, such as Assess or Treat, log only
            // the timestamp.
            switch (simEvent.type)
            {
                case SimulationEvent.Type.Send:
                    var sendEvent = (SendEvent) simEvent;
                    msg += $" {simEvent.player?.NickName} sent {simEvent.victim?.name} to {sendEvent.location}";
                    break;
                case SimulationEvent.Type.Arrive:
                    var arriveEvent = (ArriveEvent) simEvent;
                    // Here the victim object itself is interpolated, not its name, so the line
                    // shows its ToString text.
                    msg += $" {simEvent.victim} arrived at {arriveEvent.location}";
                    break;
                case SimulationEvent.Type.Talk:
                    var diagEvent = simEvent as DialogEvent;
                    msg += $" {simEvent.player?.NickName} talked to {diagEvent.victim?.name} with key \"{diagEvent.call}\". {simEvent.victim?.name} responded with \"{diagEvent.response}\"";
                    break;
                case SimulationEvent.Type.Tag:
                    var tagEvent = (TagEvent) simEvent;
                    msg += $" {simEvent.victim?.name} was tagged {tagEvent.tag} by {simEvent.player?.NickName}";
                    break;
            }
            
            Debug.Log(msg);
        }

        public Transform GetTriageEnterLocation
        {
            get => triageEnterLocation;
        }
        
        public Transform GetAmbulanceEnterLocation
        {
            get => ambulanceEnterLocation;
        }

        public Transform GetLawEnforcementArea
        {
            get => lawEnforcementLocation;
        }
        
        public Transform GetExitAreaLocation
        {
            get => exitAreaLocation;
        }

        public Transform GetEMTWaitingArea
        {
            get => emtAreaLocation;
        }

        /// <summary>
        /// Compares object references in the order shown, so the first matching field wins. A null
        /// or unknown transform gives Location.NONE.
        /// </summary>
        public Location GetLocationFromTransform(Transform tr)
        {
            if (tr == triageEnterLocation)
                return Location.TRIAGE;
            if (tr == ambulanceEnterLocation)
                return Location.AMBULANCE;
            if (tr == exitAreaLocation)
                return Location.HOME;
            if (tr == emtAreaLocation)
                return Location.EMT_WAITING_AREA;
            if (tr == lawEnforcementLocation)
                return Location.LAW_ENFORCEMENT;

            return Location.NONE;
        }
        
        /// <summary>
        /// The inverse of GetLocationFromTransform. NONE or any unlisted value returns null.
        /// </summary>
        public Transform GetTransformFromLocation(Location location)
        {
            if (location == Location.TRIAGE)
                return triageEnterLocation;
            if (location == Location.AMBULANCE)
                return ambulanceEnterLocation;
            if (location == Location.HOME)
                return exitAreaLocation;
            if (location == Location.EMT_WAITING_AREA)
                return emtAreaLocation;
            if (location == Location.LAW_ENFORCEMENT)
                return lawEnforcementLocation;

            return null;
        }
        
        /// <summary>
        /// Returns the one shared waiting area whatever location and victim are passed.
        /// </summary>
        public Transform GetWaitingArea(Location location, Victim victim)
        {
            return waitingArea;
        }

        /// <summary>
        /// The previous flag is forwarded unchanged to the simulation, which decides which way to
        /// step.
        /// </summary>
        public void SelectNextVictim(bool previous)
        {
            if(SimulationInstance.Instance == null)
                return;
            SimulationInstance.Instance.SelectNextVictim(previous);
        }
    }
}
