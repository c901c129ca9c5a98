/*
 * Base behaviour for a wiring socket attached to a selection bubble. It stays inert until
 * SelectionBubble.OnBubbleReady hands it its bubble, then registers with WiringManager and
 * subscribes to render, error and ownership events. Each of those events recomputes whether the
 * socket UI and collider are shown, and they are shown only while lines are rendered and IsMine
 * holds. OnBubbleDeregister removes the subscriptions made in Start, so the two lists must be kept
 * in step. The view id and sibling index are read lazily and cached.
 */
using System;
using CreatorSpace;
using Photon.Pun;
using UnityEngine;

namespace Pelvotia
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(SphereCollider))]
    public abstract class AbstractBubbleSocket : MonoBehaviour, ISocket
    {
        [SerializeField] GameObject socketUI;
        [SerializeField] ErrorFeedback errorFeedback;

        /// <summary>
        /// int.MinValue marks "not cached yet" for both fields. The getters fill them on the first
        /// call made after the bubble is ready.
        /// </summary>
        private int _viewId = int.MinValue;
        private int _index = int.MinValue;

        /// <summary>
        /// Set only inside the OnBubbleReady callback. The getters and event handlers check it so
        /// that nothing touches _bubble before it is assigned.
        /// </summary>
        private bool _ready;

        private SphereCollider _collider;
        private SelectionBubble _bubble;

        public abstract Type GetSocketType();

        public bool IsMine()
        {
            // The socket counts as the local player's when the bubble is ready and either this
            // client created it or it is unlocked. A locked bubble created by someone else
            // therefore hides its sockets.
            return _ready && _bubble && (_bubble.IsOriginalCreator() || !_bubble.IsLocked);
        }

        public virtual (string key, string fallbackName) GetKeyAndFallbackName()
        {
            return ("pelvotia_socket", "Socket");
        }

        public bool GetSocketViewId(out int id)
        {
            if (!_ready)
            {
                id = int.MinValue;
                return false;
            }

            // The bubble's view id is read on the first successful call and reused afterwards.
            if (_viewId == int.MinValue)
            {
                _viewId = _bubble.photonView.ViewID;
            }

            id = _viewId;
            return true;
        }

        public bool GetSocketIndex(out int index)
        {
            if (!_ready)
            {
                index = int.MinValue;
                return false;
            }

            if (_index == int.MinValue)
            {
                // The sibling index is captured once. Moving the socket in the hierarchy later
                // does not change the returned value.
                _index = transform.GetSiblingIndex();
            }
            
            index = _index;
            return true;
        }

        public Transform GetSocketTransform()
        {
            return transform;
        }

        public float GetSocketRadius()
        {
            return 0.11f;
        }

        protected virtual void Start()
        {
            _collider = GetComponent<SphereCollider>();

            // Registration waits for the bubble. Until the callback fires, the socket is
            // unregistered and the id and index getters return false.
            SelectionBubble.OnBubbleReady(gameObject, bubble =>
            {
                _ready = true;
                _bubble = bubble;
                WiringManager.RegisterSocket(this);
                WiringManager.OnRenderStateUpdate += UpdateVisibility;
                WiringManager.OnNodeError += TriggerErrorSprite;
                WiringManager.OnOverflow += TriggerErrorSprite;
                _bubble.PhotonMineEvent += OnBubbleOwnershipChange;
                _bubble.PhotonNotMineEvent += OnBubbleOwnershipChange;
                SelectionBubble.OnPreBubbleDestroyed += OnBubbleDeregister;
                SelectionBubble.OnLockStateChanged += OnBubbleOwnershipChange;
                // Applies the initial visibility now, because no render-state event may arrive
                // until something changes.
                UpdateVisibility();
            });
        }

        void OnEnable()
        {
            // Before the bubble is ready, IsMine is false anyway, and the Start callback calls
            // UpdateVisibility itself.
            if (!_ready) return;

            UpdateVisibility();
        }

        private void OnBubbleOwnershipChange(SelectionBubble bubble)
        {
            if (!_ready) return;
            // The lock-state event is static and reaches every socket, so events for other bubbles
            // are ignored.
            if (bubble != _bubble) return;
            
            UpdateVisibility();
        }

        protected virtual void OnBubbleDeregister(SelectionBubble bubble)
        {
            if (!_ready)
            {
                Debug.Log("not ready");
                return;
            }

            if (bubble != _bubble)
            {
                return;
            }

            // Mirrors the subscriptions made in Start. Any handler added there must be removed
            // here too, or the static events keep calling this socket.
            WiringManager.OnRenderStateUpdate -= UpdateVisibility;
            WiringManager.OnNodeError -= TriggerErrorSprite;
            WiringManager.OnOverflow -= TriggerErrorSprite;
            _bubble.PhotonMineEvent -= OnBubbleOwnershipChange;
            _bubble.PhotonNotMineEvent -= OnBubbleOwnershipChange;
            SelectionBubble.OnPreBubbleDestroyed -= OnBubbleDeregister;
            SelectionBubble.OnLockStateChanged -= OnBubbleOwnershipChange;
            WiringManager.DeregisterSocket(this);
        }

        public event Action SocketConnected;
        public event Action SocketDisconnected;

        public virtual void OnSocketConnected()
        {
            SocketConnected?.Invoke();
        }

        public virtual void OnSocketDisconnected()
        {
            SocketDisconnected?.Invoke();
        }

        void UpdateVisibility()
        {
            if (socketUI)
            {
                // The UI and the collider follow the same rule, so a hidden socket also drops out
                // of physics queries.
                socketUI.SetActive(WiringManager.RenderLines && IsMine());
            }

            if (_collider)
            {
                _collider.enabled = WiringManager.RenderLines && IsMine();
            }
        }

        void TriggerErrorSprite(SelectionBubble bubble, Exception exception)
        {
            // Exception errors carry no socket index, so -1 is passed to flash every socket on the
            // bubble.
            TriggerErrorSprite(bubble, -1);
        }

        void TriggerErrorSprite(SelectionBubble bubble, int index)
        {
            if (errorFeedback && _bubble && _bubble == bubble)
            {
                // An index of -1 targets all sockets on the bubble. Otherwise only the socket
                // whose cached sibling index matches the given index flashes.
                if (index == -1 || _index == index)
                {
                    errorFeedback.Trigger();
                }
            }
        }
    }
}
