/*
 * Applies an activation from this object to whatever object its sphere cast touches, and keeps
 * this in step across the network. Only the master client runs the cast. It picks the first
 * suitable rigidbody object and broadcasts that object's view ID to all clients through the
 * "run_activation" telegram. Each client then resolves the ID in ActivationRPC. DoActivate copies
 * any provider data into Data and notifies the target's IActivationReceiver. Data keeps growing
 * over later activations until CleanData empties it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;
using BrabeMex.Data_Providers;
using BrabeMex.Misc;
using BrabeMex.Misc.Tags;
using static TelegramSystem.PhotonViewExtension;

namespace BrabeMex.Crafting
{
    [RequireComponent(typeof(Tags))]
    public class Activatable : MonoBehaviourPun, ILazyTelegram
    {
        [SerializeField] protected float distance = 0.001f;
        /// <summary>
        /// Keyed by provider key; when a key is already present the new value is ignored, so the
        /// first provider wins.
        /// </summary>
        public readonly Dictionary<string, object> Data = new();
        /// <summary>
        /// Within one Activate call, HashSet.Add returns false for repeats, so each rigidbody
        /// object passes the filter at most once.
        /// </summary>
        private readonly HashSet<GameObject> _checkedItems = new();
        /// <summary>
        /// Fixed buffer for the non-allocating cast, so at most 10 hits are examined per
        /// activation.
        /// </summary>
        private readonly RaycastHit[] _results = new RaycastHit[10];
        [Header("Activatable")] [SerializeField] protected Transform testPos;
        [SerializeField] protected float testRadius;
        [SerializeField] protected TestMode mode;
        [SerializeField] protected LayerMask mask;

        protected Tags Tags;

        public virtual void LazyRegister()
        {
            // Binds the telegram name to ActivationRPC for this view, so broadcasts from Activate
            // arrive there on every client.
            Telegram.Register("run_activation", photonView, new System.Action<int>(ActivationRPC));
        }

        protected virtual void Start()
        {
            Tags = GetComponent<Tags>();
        }

        public virtual void CleanData()
        {
            Data.Clear();
        }

        public void OnActivate(bool activateKinematic)
        {
            // Non-master clients never cast and only learn the result from the master's broadcast.
            if (PhotonNetwork.IsMasterClient) Activate(activateKinematic);
        }

        protected virtual void Activate(bool activateKinematic)
        {
            var results = Physics.SphereCastNonAlloc(testPos.position, testRadius, GetTestDir(), _results,
                distance, mask);
            if (results == 0) return;

            // Adding our own object first makes the Add filter below reject hits on this object's
            // own rigidbody.
            _checkedItems.Add(gameObject);

            // Grab the first result with a rigidbody attached, and IT's the one which ultimately gets notified.
            var target = _results.Take(results)
                .Where(result => result.collider != null)
                .Where(result => result.collider.attachedRigidbody != null)
                .Select(result => new
                {
                    result,
                    resultRBody = result.collider.attachedRigidbody
                })
                .Where(a => a.resultRBody != null)
                .Where(a => _checkedItems.Add(a.resultRBody.gameObject))
                .Where(a => !a.resultRBody.isKinematic | activateKinematic)
                .Where(a => a.resultRBody.gameObject != gameObject)
                .Select(a => a.resultRBody.gameObject)
                .FirstOrDefault();

            // When no hit qualifies, nothing is broadcast.
            if (target != null)
                photonView.SendTelegram("run_activation", RpcTarget.All,
                    target ? target.GetPhotonView().ViewID : -1);

            // Emptied so the next activation starts with no remembered objects.
            _checkedItems.Clear();
        }

        private void ActivationRPC(int target)
        {
            // An ID of -1 becomes a null target, which makes DoActivate return null without doing
            // anything.
            DoActivate(target == -1 ? null : PhotonNetwork.GetPhotonView(target).gameObject);
        }

        protected virtual IActivationReceiver DoActivate(GameObject target)
        {
            if (target == null) return null;

            // Providers get added to the dictionary
            if (target.IsTaggedAs(SpecialTags.PROVIDER))
                foreach (var provider in target.GetComponents<IDataProvider>())
                    if (!Data.ContainsKey(provider.GetKey()))
                        Data.Add(provider.GetKey(), provider.GetData());

            // Only notify active objects
            if (!target.IsTaggedAs(SpecialTags.ACTIVATABLE)) return null;

            // The receiver is returned so overriding classes can act on the notified object.
            var activationTarget = target.GetComponent<IActivationReceiver>();
            activationTarget.Activate(gameObject);
            return activationTarget;
        }

        /// <summary>
        /// FORWARD follows testPos's own forward axis, DOWN uses world down, and any other mode
        /// throws.
        /// </summary>
        private Vector3 GetTestDir()
        {
            Vector3 dir;
            switch (mode)
            {
                case TestMode.FORWARD:
                    dir = testPos.transform.forward;
                    break;
                case TestMode.DOWN:
                    dir = Vector3.down;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return dir.normalized;
        }
    }
}
