/*
 * Photon-networked NPC base holding its interaction interface and handler, navigators, dialog
 * asset and a busy flag. The navigator fields are exposed read-only but are not assigned in this
 * class. Awake is empty and GetInteractResult always returns null here.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Serialization;
using UnityEngine.Events;
using Photon.Pun;
using BrabeMex.GlobalVariables;
using BrabeMex.PuNNet;

namespace BrabeMex.MassCasualty
{
    public class NPC : MonoBehaviourPunCallbacks
    {
        [SerializeField] protected NPCInteractionInterface interactionInterface;
        [SerializeField] protected NPCInteractionHandler interactionHandler;

        protected AINavigator navigator;
        public AINavigator Navigator => navigator;

        protected AINavigatorNetworked networkedNavigator;
        public AINavigatorNetworked NetworkedNavigator => networkedNavigator;

        /// <summary>
        /// FormerlySerializedAs makes data saved under the former field name load into this field.
        /// </summary>
        [SerializeField][FormerlySerializedAs("attributes")] protected NPCDialog dialog;
        public NPCInteractionInterface GetInterface => interactionInterface;
        public NPCInteractionHandler GetInteractionHandler => interactionHandler;

        protected bool busy;
        public bool Busy => busy;
        /// <summary>
        /// SetBusy only stores the flag and does not invoke onBusy or onNotBusy.
        /// </summary>
        public void SetBusy(bool val) => busy = val;
        public UnityEvent onBusy;
        public UnityEvent onNotBusy;
        
        protected void Awake()
        {
        }

        protected DialogOption GetInteractResult(string key)
        {
            return null;
        }
    }
}
