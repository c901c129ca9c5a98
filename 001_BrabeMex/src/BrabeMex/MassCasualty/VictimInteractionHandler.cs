/*
 * Routes prompts and simulation events for one victim to UnityEvents configured in the inspector,
 * and supplies handler methods those events can call. Awake turns the actions and simActions lists
 * into lookup maps, so TryPerformAction and TryPerformSimulationAction only see entries present at
 * Awake. The handler methods forward to the Victim: Send interactions with a destination name,
 * navigation toggles, the interface's name reveal, and posture changes at the victim's current
 * place after consciousness and compliance checks.
 */
using Photon.Pun;
using Photon.Realtime;
using UnityEngine.Events;
using System.Collections.Generic;
using UnityEngine;
using System;
using NaughtyAttributes;
using UnityEngine.Serialization;

namespace BrabeMex.MassCasualty
{
    public class VictimInteractionHandler : NPCInteractionHandler
    {
        [FormerlySerializedAs("victim")] 
        public Victim victim;

        // List of all available actions
        // that can be triggered by string/key
        [System.Serializable]
        public class VictimAction
        {
            public string prompt;
            public UnityEvent onPrompt;
        }

        public List<VictimAction> actions = new List<VictimAction>();
        /// <summary>
        /// Filled from actions in Awake; each prompt string maps to at most one event.
        /// </summary>
        public Dictionary<string, UnityEvent> actionMap = new Dictionary<string, UnityEvent>();

        [Serializable]
        public class SimulationAction
        {
            public SimulationEvent.Type simEventType;
            public UnityEvent onSimEvent;
        }

        public List<SimulationAction> simActions = new List<SimulationAction>();
        public Dictionary<SimulationEvent.Type, UnityEvent> simActionMap = new Dictionary<SimulationEvent.Type, UnityEvent>();

        private void Awake()
        {
            // Initialize action map
            foreach (VictimAction victimAction in actions)
            {
                // When prompts are duplicated, the first entry wins and later ones are only
                // logged.
                if (!actionMap.ContainsKey(victimAction.prompt))
                {
                    actionMap.Add(victimAction.prompt, victimAction.onPrompt);
                }
                else
                {
                    Debug.Log(this.gameObject.name + " Action already exists: " + victimAction.prompt);
                }
            }

            foreach (SimulationAction victimAction in simActions)
            {
                // Same rule for simulation event types: the first entry wins, and duplicates are
                // logged and skipped.
                if (!simActionMap.ContainsKey(victimAction.simEventType))
                {
                    simActionMap.Add(victimAction.simEventType, victimAction.onSimEvent);
                }
                else
                {
                    Debug.Log(this.gameObject.name + " Simulation action already exists: " + victimAction.simEventType.ToString());
                }
            }
        }

        /// <summary>
        /// Keys not in the map are ignored silently, and a null event entry is skipped by the
        /// null-conditional call.
        /// </summary>
        public void TryPerformAction(string key)
        {
            if (actionMap.ContainsKey(key))
            {
                actionMap[key]?.Invoke();
            }
        }

        public void TryPerformSimulationAction(SimulationEvent.Type type)
        {
            if (simActionMap.ContainsKey(type))
            {
                simActionMap[type]?.Invoke();
            }
        }

        public void RevealName()
        {
            victim.GetInterface.RevealName();
        }

        public void GoToAmbulance()
        {
            // The destination names AMBULANCE, TRIAGE and HOME are passed as plain strings to
            // Victim.Interact with the Send event type.
            victim.Interact("AMBULANCE", SimulationEvent.Type.Send);
        }

        public void GoToTriage()
        {
            victim.Interact("TRIAGE", SimulationEvent.Type.Send);
        }

        public void GoHome()
        {
            victim.Interact("HOME", SimulationEvent.Type.Send);
        }

        public void PauseTravel()
        {
            victim.DisableNavigation();
        }

        public void ResumeTravel()
        {
            victim.EnableNavigation();
        }

        public void StopTravel()
        {
        }

        public void TrySit()
        {
            // Without a current place there is nothing to sit at, so the request is dropped
            // without a message.
            if (victim.CurrentPlace == null)
            {
                return;
            }

            // An unconscious victim only triggers a message here; the method goes on to the
            // instruction check.
            if (!victim.Status.isConscious)
            {
                NotificationManager.Instance.Message("This patient is unconscious...");
            }

            // Refusing instructions stops the request after the message. This is checked before
            // canMoveOnOwn, so a victim failing both sees only this message.
            if (!victim.canFollowInstructions)
            {
                NotificationManager.Instance.Message("This patient won't follow instructions...");
                return;
            }

            // A victim who cannot move alone is left as is, with no message.
            if (!victim.canMoveOnOwn)
            {
                return;
            }

            victim.CurrentPlace.Sit(victim);
        }

        public void TryLay()
        {
            if (victim.CurrentPlace == null)
            {
                return;
            }

            if (!victim.Status.isConscious)
            {
                NotificationManager.Instance.Message("This patient is unconscious...");
            }

            if (!victim.canFollowInstructions)
            {
                NotificationManager.Instance.Message("This patient won't follow instructions...");
                return;
            }

            // Unlike TrySit and TryStand, laying down is not blocked by canMoveOnOwn.
            victim.CurrentPlace.Lay(victim);
        }

        public void TryStand()
        {
            if (victim.CurrentPlace == null)
            {
                return;
            }

            if (!victim.Status.isConscious)
            {
                NotificationManager.Instance.Message("This patient is unconscious...");
            }

            if (!victim.canFollowInstructions)
            {
                NotificationManager.Instance.Message("This patient won't follow instructions...");
                return;
            }

            if (!victim.canMoveOnOwn)
            {
                return;
            }

            victim.CurrentPlace.Stand(victim);
        }

        /// <summary>
        /// Only reports through NotificationManager why the victim cannot respond; it changes no
        /// state.
        /// </summary>
        public void TryCalm()
        {
            if (!victim.Status.isConscious)
            {
                NotificationManager.Instance.Message("This patient is unconscious...");
            }

            if (!victim.canFollowInstructions)
            {
                NotificationManager.Instance.Message("This patient won't follow instructions...");
                return;
            }
        }
    }
}
