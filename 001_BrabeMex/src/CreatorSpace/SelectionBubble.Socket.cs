using System;
using Pelvotia;
using UnityEngine;

namespace CreatorSpace
{
    // The bubble as a wiring socket: a receiver that takes spawnables is wired to the bubble
    // itself, which sends itself as the value.
    public partial class SelectionBubble : ISender
    {
        /// <summary>
        /// Below the nodes' socket indices (their sibling order), so the bubble's own socket never
        /// shares an index with one of them.
        /// </summary>
        const int BubbleSocketIndex = -1;

        public object Produce() => this;

        public Type GetSocketType() => typeof(SelectionBubble);

        public bool GetSocketViewId(out int id)
        {
            id = photonView ? photonView.ViewID : 0;
            return id != 0;
        }

        public bool GetSocketIndex(out int index)
        {
            index = BubbleSocketIndex;
            return true;
        }

        public Transform GetSocketTransform() => transform;

        public float GetSocketRadius() => BubbleCollider is SphereCollider sphere ? sphere.radius : 0;

        public void OnSocketConnected() { }

        public void OnSocketDisconnected() { }

        /// <summary>
        /// As for the nodes' sockets: the creator's bubbles, and unlocked ones, are this user's to wire.
        /// </summary>
        public bool IsMine() => IsOriginalCreator() || !IsLocked;

        public (string key, string fallbackName) GetKeyAndFallbackName()
        {
            return Info == null ? ("pelvotia_socket", "Socket") : (Info.TranslationKey, string.IsNullOrEmpty(overriddenPrettyName) ? Info.SpawnableName : overriddenPrettyName);
        }
    }
}
