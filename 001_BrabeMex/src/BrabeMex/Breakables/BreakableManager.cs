/*
 * Turns a break reported by any BreakableItem into a networked event. OnBreak sends a telegram to
 * every client. Each client then plays that type's particles and sound, resets any crafting
 * station on the item and logs the break. Only the master client destroys the item and, if it is
 * flagged, spawns a fresh copy at its start pose. Start indexes the inspector types by name, so it
 * must run before a break arrives.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using BrabeMex.Crafting;
using BrabeMex.Misc;
using Photon.Pun;
using TelegramSystem;

namespace BrabeMex.Breakables
{
    public class BreakableManager : MonoBehaviourPun, ILazyTelegram
    {
        [SerializeField]
        private BreakType[] types;
        [SerializeField]
        private LayerMask ignoreMask;
        [SerializeField]
        private bool debug;

        public static LayerMask IgnoreMask;

        public static event Action<int> OnRespawn;
        private readonly Dictionary<string, BreakType> _types = new Dictionary<string, BreakType>();

        public void LazyRegister(){
            // The name registered here must match the one OnBreak sends.
            Telegram.Register("breakable_item_break", photonView, new Action<int, float>(DoBreakRPC));
        }

        private void Start()
        {
            IgnoreMask = ignoreMask;

            foreach (var itemType in types)
            {
                _types.Add(itemType.type, itemType);
            }
        }

        private void OnEnable()
        {
            BreakableItem.OnBreak += OnBreak;
        }
        private void OnDisable()
        {
            BreakableItem.OnBreak -= OnBreak;
        }

        private void OnBreak(int id, float impulse)
        {
            photonView.SendTelegram("breakable_item_break", Photon.Pun.RpcTarget.All, id, impulse);
        }
        private void DoBreakRPC(int id, float impulse)
        {
            var b = PhotonNetwork.GetPhotonView(id).GetComponent<BreakableItem>();
            if (!b) return;

            // Throws if the item's breakType has no matching entry in the inspector array.
            var type = _types[b.breakType];
            var pos = b.transform.position;

            if (type.breakParticles)
            {
                // One particle system is reused per type, so it is moved to the break point before
                // each play.
                type.breakParticles.transform.position = pos;
                type.breakParticles.Play();
            }
            if (type.liquidParticles && b.liquidMat)
            {
                type.liquidParticles.transform.position = pos;
                type.liquidParticles.GetComponent<ParticleSystemRenderer>().material = b.liquidMat;
                type.liquidParticles.Play();
            }
            if (b.TryGetComponent(out CraftingStation cs))
            {
                cs.Reset();
            }

            if (type.breakSound)
            {
                LazySoundSystem.PlaySound(type.breakSound, "default", pos);
            }

            if (debug)
                Debug.Log("Breaking Impulse " + impulse);

            LabReport.Instance.AddWithTimeStamp("An object was shattered on the ground");

            // Every client runs the effects above, but destruction and respawn happen only once,
            // on the master client.
            if (!PhotonNetwork.IsMasterClient) return;
            if (b.respawnOnBreak)
            {
                // This runs before Destroy so the respawn can still read the item's start pose and
                // parent.
                RespawnBreakable(b);
            }

            PhotonNetwork.Destroy(b.gameObject);
        }

        private void RespawnBreakable(BreakableItem breakable)
        {
            // Unity names instances after their prefab plus a suffix such as (Clone). Taking the
            // text before the first parenthesis, so that Flask(Clone) becomes Flask, gives the
            // resource name PhotonNetwork.Instantiate loads.
            var path = breakable.gameObject.name.Split("(");

            Debug.Log("Breakable trying to respawn: " + path[0]);

            var pref = PhotonNetwork.Instantiate(path[0], breakable.GetStartTransformValues.Position, breakable.GetStartTransformValues.Rotation);
            pref.transform.parent = breakable.transform.parent;

            OnRespawn?.Invoke(pref.GetComponent<PhotonView>().ViewID);
        }

        [Serializable]
        internal class BreakType
        {
            [SerializeField]
            internal string type;
            [SerializeField]
            internal ParticleSystem breakParticles;
            [SerializeField]
            internal ParticleSystem liquidParticles;
            [SerializeField]
            internal AudioClip breakSound;
        }
    }
}
