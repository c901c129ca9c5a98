/*
 * Ties each wiring node to its selection bubble and keeps part visibility and error feedback in
 * step with global wiring events. Start waits until the bubble is ready, registers the node as the
 * bubble's peer, then subscribes to render, error, overflow, ownership, lock and pre-destroy
 * events. Only the master client also listens for joining players. OnBubbleDeregister removes
 * these subscriptions when this node's own bubble is about to be destroyed. Subclasses override
 * the stream, message and late-join hooks.
 */
using UnityEngine;
using System;
using NaughtyAttributes;
using TMPro;
using CreatorSpace;
using Random = UnityEngine.Random;

namespace Pelvotia
{
    public abstract class AbstractNode : MonoBehaviour, SelectionBubble.IPeer
    {
        /// <summary>
        /// Objects that UpdateVisibility shows or hides together.
        /// </summary>
        [SerializeField] protected GameObject[] parts;
        [SerializeField] protected ErrorFeedback errorFeedback;


        protected SelectionBubble Bubble;
        protected SelectionBubble.IPeer Peer => this;
        /// <summary>
        /// Records whether HandleLateJoin was attached, so deregistration removes it only when it
        /// was actually added.
        /// </summary>
        private bool hasLateJoinAction;

        public virtual object[] StreamWrite()
        {
            return Array.Empty<object>();
        }

        public virtual void StreamRead(object[] data)
        {
        }

        public virtual void RegisterMessages()
        {
        }

        protected virtual void Start()
        {
            // Bubble is still unset here, but overrides of UpdateVisibility run their own work;
            // the call inside the callback applies the real visibility.
            UpdateVisibility();
            SelectionBubble.OnBubbleReady(this.gameObject, bubble =>
            {
                Peer.RegisterPeer();
                Bubble = Peer.GetBubble();
                
                WiringManager.OnRenderStateUpdate += UpdateVisibility;
                WiringManager.OnNodeError += TriggerErrorSprite;
                WiringManager.OnOverflow += TriggerErrorSprite;
                bubble.PhotonMineEvent += OnBubbleOwnershipChange;
                bubble.PhotonNotMineEvent += OnBubbleOwnershipChange;
                if (Peer.IsMaster())
                {
                    bubble.OnPlayerJoined += HandleLateJoin;
                    hasLateJoinAction = true;
                }
                
                SelectionBubble.OnLockStateChanged += OnBubbleOwnershipChange;
                SelectionBubble.OnPreBubbleDestroyed += OnBubbleDeregister;
                
                // If initialized with disabled renderConnections, turn off
                UpdateVisibility();
            });
        }

        protected virtual void UpdateVisibility()
        {
            if (!SelectionBubble.Registry.IsBubbleRegistered(Bubble)) return;
            if (parts is not {Length: > 0}) return;
            // Parts show only while wire rendering or debug mode is on, and then only to the
            // bubble's original creator or while the bubble is unlocked.
            var active = (WiringManager.RenderLines || WiringManager.DebugMode) && (Bubble.IsOriginalCreator() || !Bubble.IsLocked);
            foreach (var part in parts)
            {
                part.SetActive(active);    
            }
        }

        protected virtual void OnBubbleDeregister(SelectionBubble bubble)
        {
            // This event is static and fires for every bubble, so events for other bubbles are
            // ignored.
            if (bubble != Bubble) return;
            if (Bubble)
            {
                Bubble.PhotonMineEvent -= OnBubbleOwnershipChange;
                Bubble.PhotonNotMineEvent -= OnBubbleOwnershipChange;
                if (hasLateJoinAction)
                {
                    Bubble.OnPlayerJoined -= HandleLateJoin;
                }
                hasLateJoinAction = false;
            }
            WiringManager.OnRenderStateUpdate -= UpdateVisibility;
            WiringManager.OnNodeError -= TriggerErrorSprite;
            WiringManager.OnOverflow -= TriggerErrorSprite;
            
            
            SelectionBubble.OnLockStateChanged -= OnBubbleOwnershipChange;
            SelectionBubble.OnPreBubbleDestroyed -= OnBubbleDeregister;
        }
        
        protected virtual void OnBubbleOwnershipChange(SelectionBubble bubble)
        {
            if (bubble != Bubble) return;
            UpdateVisibility();
        }

        protected virtual void HandleLateJoin(int newPlayer)
        {
        }

        /// <summary>
        /// The exception is ignored; both node errors and overflows only flash the feedback for
        /// this node's bubble.
        /// </summary>
        private void TriggerErrorSprite(SelectionBubble bubble, Exception exception) => TriggerErrorSprite(bubble, -1);

        private void TriggerErrorSprite(SelectionBubble bubble, int index)
        {
            if (errorFeedback && Bubble && Bubble == bubble)
                errorFeedback.Trigger();
        }
    }
}
