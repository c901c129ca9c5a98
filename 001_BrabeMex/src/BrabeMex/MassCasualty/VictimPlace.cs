/*
 * Represents a spot where one victim can sit, lie or stand, and keeps the occupant in step across
 * the Photon room. Each enabled place is listed in a static map by its PhotonView ID. Sit, Lay and
 * Stand snap the victim to the matching transform, stop its navigation, set animator flags and
 * link the victim back to this place; Remove moves it to the exit and restores navigation.
 * SetOccupied sends the occupant's view ID to other clients through a telegram that LazyRegister
 * binds to SyncOccupant.
 */
using TelegramSystem;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using System.Collections.Generic;
using NaughtyAttributes;
using System;

namespace BrabeMex.MassCasualty
{
    [RequireComponent(typeof(PhotonView))]
    public class VictimPlace : MonoBehaviourPunCallbacks, ILazyTelegram
    {
        /// <summary>
        /// The single occupant; null means the place is free. Sit, Lay, Stand and Remove change it
        /// only locally, while SetOccupied also informs other clients.
        /// </summary>
        private Victim currentVictim = null;

        public enum Type
        {
            Sit,
            Lay,
            Stand
        }

        [SerializeField]
        private Transform exitTransform, sitTransform, layTransform, standTransform;
        public Type type;

        public Victim GetVictim => currentVictim;
        public int GetPhotonViewID => photonView.ViewID;

        public Transform SitTransform => sitTransform;

        /// <summary>
        /// Shared by all places and keyed by PhotonView ID, so a view ID received over the network
        /// can be turned back into its place.
        /// </summary>
        public static Dictionary<int, VictimPlace> mapViewToSeat = new Dictionary<int, VictimPlace>();

        private void OnEnable()
        {
            // Calls the base so Photon callback registration still happens, since this method
            // hides the base one.
            base.OnEnable();
            // Dictionary.Add throws if another enabled place already uses this view ID.
            mapViewToSeat.Add(photonView.ViewID, this);

            // Only the sit transform falls back to this object's transform; the lay, stand and
            // exit transforms are used without such a fallback.
            if (sitTransform == null)
            {
                sitTransform = transform;
            }
        }

        private void OnDisable()
        {
            base.OnDisable();
            mapViewToSeat.Remove(photonView.ViewID);
        }

        public bool Occupied
        {
            get { return currentVictim != null; }
        }

        public Victim GetOccupant
        {
            get { return currentVictim; }
        }

        public void SetOccupied(Victim victim)
        {
            // Setting the same occupant again does nothing and sends nothing.
            if (victim == currentVictim)
            {
                return;
            }

            currentVictim = victim;

            // Clearing to null happens only locally; only a non-null occupant is sent to the other
            // clients.
            if (victim == null)
            {
                return;
            }

            photonView.SendTelegram("sync_occupant", RpcTarget.Others, victim.GetPhotonView.ViewID);
        }

        public void Sit(Victim victim)
        {
            currentVictim = victim;

            victim.transform.SetPositionAndRotation(sitTransform.position, sitTransform.rotation);
            victim.DisableNavigation();

            // The victim's obstacle component is switched off while it occupies the place.
            victim.Obstacle.enabled = false;

            // sitting and laying are kept mutually exclusive: each posture method sets its own
            // flag and clears the other.
            victim.GetAnimator?.SetBool("laying", false);
            victim.GetAnimator?.SetBool("sitting", true);
            victim.GetAnimator?.SetFloat("MoveSpeed", 0f);

            victim.SetCurrentPlace(this);
            type = Type.Sit;
        }

        public void Lay(Victim victim)
        {
            currentVictim = victim;

            victim.transform.SetPositionAndRotation(layTransform.position, layTransform.rotation);
            victim.DisableNavigation();

            victim.Obstacle.enabled = false;

            victim.GetAnimator?.SetBool("sitting", false);
            victim.GetAnimator?.SetBool("laying", true);
            victim.GetAnimator?.SetFloat("MoveSpeed", 0f);

            victim.SetCurrentPlace(this);
            type = Type.Lay;

        }

        public void Stand(Victim victim)
        {
            currentVictim = victim;

            victim.transform.SetPositionAndRotation(standTransform.position, standTransform.rotation);
            victim.DisableNavigation();

            victim.Obstacle.enabled = false;

            victim.GetAnimator?.SetBool("sitting", false);
            victim.GetAnimator?.SetBool("laying", false);
            // Standing clears both posture flags and fires the stand trigger instead of setting a
            // bool.
            victim.GetAnimator?.SetTrigger("stand");
            victim.GetAnimator?.SetFloat("MoveSpeed", 0f);

            victim.SetCurrentPlace(this);
            type = Type.Stand;
        }

        public void Remove(Victim victim)
        {
            // Clears the occupant whatever victim is passed, and re-enables the Navigator directly
            // rather than through EnableNavigation.
            victim.transform.SetPositionAndRotation(exitTransform.position, exitTransform.rotation);

            victim.Navigator.enabled = true;
            victim.SetCurrentPlace(null);

            victim.GetAnimator?.SetBool("sitting", false);
            victim.GetAnimator?.SetBool("laying", false);

            currentVictim = null;
        }

        public void LazyRegister()
        {
            // Binds the sync_occupant telegram sent by SetOccupied to SyncOccupant on this view.
            Telegram.Register("sync_occupant", photonView, new System.Action<int>(SyncOccupant));
        }

        private void SyncOccupant(int photonViewId)
        {
            PhotonView pv = PhotonNetwork.GetPhotonView(photonViewId);

            // Resolves the received ID back to a Victim. If that object has no Victim component,
            // the occupant is left unchanged; otherwise only the reference is updated and the
            // victim is not moved.
            Victim victim = pv.GetComponent<Victim>();

            if (victim == null)
            {
                return;
            }

            currentVictim = victim;
        }
    }
}
