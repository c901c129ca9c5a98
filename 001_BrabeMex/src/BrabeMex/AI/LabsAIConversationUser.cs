/*
 * A conversation user that exposes the last-awakened instance as a singleton. Once Photon is
 * connected and a master client exists, it attaches itself to the player's head camera with a
 * zeroed local transform.
 */
using System.Collections;
using UnityEngine;
using BRATAREL;

namespace BrabeMex.AI
{
    /// <summary>
    /// The earlier execution order lets Instance be set before scripts with the default order run
    /// their Awake.
    /// </summary>
    [DefaultExecutionOrder(-100)]
    public class LabsAIConversationUser : User
    {
        static LabsAIConversationUser _instance;

        public static LabsAIConversationUser Instance => _instance;

        protected override void Awake()
        {
            _instance = this;

            base.Awake();

            StartCoroutine(AttachToPlayerCoroutine());
        }

        private IEnumerator AttachToPlayerCoroutine()
        {
            yield return new WaitUntil(() => Photon.Pun.PhotonNetwork.IsConnected);
            yield return new WaitUntil(() => Photon.Pun.PhotonNetwork.MasterClient != null);
            
            transform.SetParent(Autohand.AutoHandPlayer.Instance.headCamera.transform);
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
        }
    }
}
