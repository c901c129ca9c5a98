/*
 * A trash can trigger: on the master client, a rigidbody tagged CAN_TRASH that enters it is
 * network-destroyed, and a telegram plays the particles and fizzle sound and logs the disposal on
 * every client.
 */
using Photon.Pun;
using BrabeMex.Misc;
using TelegramSystem;
using UnityEngine;

namespace BrabeMex.Experiments
{
    public class Trash : MonoBehaviourPun, ILazyTelegram
    {
        [SerializeField] private ParticleSystem particles;
        [SerializeField] private AudioClip fizzle;

        public void LazyRegister() => Telegram.Register("trash_delete",photonView,new System.Action(DeleteObject));

        private void OnTriggerEnter(Collider other)
        {
            // Only the master client acts, so each object is destroyed and announced just once.
            if (!PhotonNetwork.IsMasterClient)
                return;

            // The tag is checked on the rigidbody's GameObject, so a child collider counts for its
            // whole object.
            var obj = other.attachedRigidbody.gameObject;

            if (!obj.IsTaggedAs(Misc.Tags.SpecialTags.CAN_TRASH))
                return;

            photonView.SendTelegram("trash_delete",RpcTarget.All);
            PhotonNetwork.Destroy(obj);
        }

        /// <summary>
        /// Runs on every client, and each one writes the entry to its own LabReport.
        /// </summary>
        private void DeleteObject()
        {
            LabReport.Instance.AddWithTimeStamp("An object was thrown away in the trash can");
            particles.Play();
            LazySoundSystem.PlaySound(fizzle,"default",transform.position);
        }
    }
}
