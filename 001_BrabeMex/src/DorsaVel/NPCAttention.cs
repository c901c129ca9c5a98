/*
 * Turns the NPC's head toward one chosen network player each frame. UpdateLookTarget looks up that
 * player's head target through the local player manager and switches attention on, or off when
 * given null. Start makes sure a HeadsetLook instance exists.
 */
using Photon.Pun;
using UnityEngine;

namespace DorsaVel
{
    public class NPCAttention : MonoBehaviourPun
    {
        [SerializeField] private HeadsetLook headsetLookPrefab;
        [SerializeField] private GameObject avatarHead;
        Transform transformOfPlayerToGiveAttentionTo;

        bool isGivingAttention = false;

        [SerializeField] private MonoFlag playerIsGazing;

        /// <summary>
        /// Creates one HeadsetLook from the prefab only when no instance is registered yet.
        /// </summary>
        private void Start()
        {
            if (HeadsetLook.instance == null)
            {
                Instantiate(headsetLookPrefab);
            }
        }

        /// <summary>
        /// Update the player to give attention to.
        /// </summary>
        public void UpdateLookTarget(Photon.Realtime.Player player)
        {
            // inject player that we want to give attention to
            if (player == null)
            {
                // A null player stops tracking on the next Update, and the stored transform is
                // kept but left unused.
                isGivingAttention = false;
                return;
            }

            var player_transform = LocalPlayerManager.NetworkPlayerRef.networkPlayerSpawner.NetworkPlayerList[player];
            transformOfPlayerToGiveAttentionTo = player_transform.headTarget;
            isGivingAttention = true;
        }

        void Update()
        {
            if (isGivingAttention)
            {
                // LookAt is applied every frame while attention is on, so the head follows the
                // target as it moves.
                avatarHead.transform.LookAt(transformOfPlayerToGiveAttentionTo.position);
            }
            else
            {
                //smoothly transition back to orginal rotation
                if (transform.rotation != Quaternion.identity)
                {
                    avatarHead.transform.rotation = Quaternion.Lerp(transform.rotation,
                        Quaternion.identity,
                        2f * Time.deltaTime);
                }
            }
        }
    }
}
