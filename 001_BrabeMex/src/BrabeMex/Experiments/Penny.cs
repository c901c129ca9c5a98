/*
 * Holds a penny's mass and keeps it the same on all clients. The master client takes "penny_mass"
 * from crafting data and sends it as a buffered telegram, and Photon serialization then streams
 * the value from the owner. The mass is exposed both through GetMass and as a data entry under the
 * key "mass".
 */
using System.Collections.Generic;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;
using BrabeMex.Crafting;
using BrabeMex.Data_Providers;
using BrabeMex.Mass;

namespace BrabeMex.Experiments
{
    public class Penny : MonoBehaviourPun, IMass, ICraftingDataReceiver, IDataProvider, IPunObservable, ILazyTelegram
    {
        public  float   mass = 2.5f;
        [HideInInspector]
        public bool hasMassChanged = false;
        
        #region Public Methods
        public void LazyRegister()
        {
            Telegram.Register("Penny_AcceptData", photonView, new System.Action<float>(AcceptDataTelegram));
        }
        public void AcceptData(GameObject interaction, Dictionary<string, object> data)
        {
            if (!PhotonNetwork.IsMasterClient)
                return;
            if (!data.ContainsKey("penny_mass"))
                return;
            
            // The cast needs the boxed value to be a float; PennyAcid.OnEmpty supplies its float
            // _mass under this key.
            photonView.SendTelegram("Penny_AcceptData", RpcTarget.AllBuffered, (float)data["penny_mass"]);
        }
        private void AcceptDataTelegram(float pennyMass)
        {
            Debug.Log("getting the penny mass data " + pennyMass);
            hasMassChanged = true;
            mass = pennyMass;
        }
        /// <summary>
        /// This is the same key that PennyAcid.AcceptData looks for.
        /// </summary>
        public string GetKey()
        {
            return "mass";
        }

        public object GetData()
        {
            return mass;
        }
        #endregion
        #region IMass
        public float GetMass() => mass;
        #endregion
        #region IPunObservable
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            // The owner writes the mass and every other client overwrites its own copy, so local
            // changes on non-owners do not last.
            if (stream.IsWriting)
                stream.SendNext(mass);
            else
                mass = (float)stream.ReceiveNext();
        }

        #endregion


    }
}
