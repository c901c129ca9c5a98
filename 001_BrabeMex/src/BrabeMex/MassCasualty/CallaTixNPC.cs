/*
 * Base behaviour for networked simulation characters. It caches its navigation components and then
 * waits until Photon is connected and a master client is known. On clients other than the master
 * it disables local navigation, so only the master moves the character. It also holds a busy state
 * that switches interaction on and off, looks up dialog options by key across the currently
 * activated option groups, and exposes networked arrival as a flag that is cleared when it is
 * read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using Photon.Pun;
using Photon.Voice;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;


namespace BrabeMex.MassCasualty
{
    public class CallaTixNPC : MonoBehaviourPun
    {
        [SerializeField] protected VictimInteractionInterface interactionInterface;
        [SerializeField] protected VictimInteractionHandler interactionHandler;
        
        protected AINavigator navigator;
        protected AINavigatorNetworked networkedNavigator;
        [SerializeField, FormerlySerializedAs("attributes")] protected NPCDialog dialog;
        
        protected NavMeshAgent navMeshAgent;
        protected NavMeshObstacle navMeshObstacle;
        protected NavMeshAgentWander navMeshAgentWander;

        protected bool busy;

        public AINavigator Navigator
        {
            get => navigator;
        }

        public AINavigatorNetworked NetworkedNavigator
        {
            get => networkedNavigator;
        }

        public VictimInteractionInterface GetInterface
        {
            get => interactionInterface;
        }

        public VictimInteractionHandler GetInteractionHandler
        {
            get => interactionHandler;
        }

        public bool Busy
        {
            get => busy;
        }

        /// <summary>
        /// Fires onBusy or onNotBusy on every call, even when the value does not change, so
        /// listeners may run more than once for the same state.
        /// </summary>
        public void SetBusy(bool val)
        {
            busy = val;

            if (busy)
            {
                interactionInterface?.DisableInteraction();
                onBusy?.Invoke();
            }
            else
            {
                interactionInterface?.EnableInteraction();
                onNotBusy?.Invoke();
            }
        }

        /// <summary>
        /// Raised by SetBusy after interaction has been disabled (onBusy) or enabled (onNotBusy).
        /// </summary>
        public UnityEngine.Events.UnityEvent onBusy;
        public UnityEngine.Events.UnityEvent onNotBusy;
        
        protected virtual void Awake()
        {
            navigator = GetComponent<AINavigator>();
            networkedNavigator = GetComponent<AINavigatorNetworked>();
            navMeshAgent = GetComponent<NavMeshAgent>();
            navMeshObstacle = GetComponent<NavMeshObstacle>();
            navMeshAgentWander = GetComponent<NavMeshAgentWander>();
            
            // Component lookups happen first so that Init and subclasses see them already cached.
            StartCoroutine(Init());
        }

        /// <summary>
        /// Both waits are needed because IsMasterClient means nothing until the client is connected
        /// and a master exists. The object must carry an AINavigatorNetworked, because its arrival
        /// event is subscribed unconditionally at the end.
        /// </summary>
        IEnumerator Init()
        {
            yield return new WaitUntil(()=>PhotonNetwork.IsConnectedAndReady);
            yield return new WaitUntil(()=>PhotonNetwork.MasterClient != null);
            
            if (!PhotonNetwork.IsMasterClient)
            {
                if (navigator)
                    navigator.enabled = false;

                if (navMeshAgent)
                    navMeshAgent.enabled = false;
                
                if (navMeshObstacle)
                    navMeshObstacle.enabled = false;
                
                if (navMeshAgentWander)
                    navMeshAgentWander.enabled = false;
            }
            
            // Networked arrival carries no transform, so null is passed and only the flag is set.
            networkedNavigator.onArrivedNetworked.AddListener(()=>Arrived(null));
        }
        
        
        /// <summary>
        /// Searches the activated groups in order and returns the first option whose group holds
        /// the key. It returns null when there is no dialog or no group matches.
        /// </summary>
        protected DialogOption GetInteractResult(string key)
        {
            if (dialog == null)
                return null;
            
            DialogOption option = null;
            foreach (var s in interactionInterface.activated)
            {
                if (dialog.dialogOptionGroupsMap[s].victimDialogMap.ContainsKey(key))
                {
                    option = dialog.dialogOptionGroupsMap[s].victimDialogMap[key];
                    break;
                }
            }

            return option;
        }

        protected bool _arrived = false;
        protected void Arrived(Transform t)
        {
            _arrived = true;
        }

        /// <summary>
        /// Reading consumes the flag: after one arrival, the first call returns true and resets it,
        /// and a second call returns false until the next arrival.
        /// </summary>
        protected bool GetArrived()
        {
            bool ret = _arrived;
            _arrived = false;
            return ret;
        }

    }
}
