/*
 * Holds a mass value, 5 by default, that it reports as its mass and hands out as crafting data
 * under the key mass. Crafting data carrying a mass is taken only on the master client and sent by
 * buffered telegram to every client, which sets the field everywhere.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using BrabeMex.Crafting;
using BrabeMex.Data_Providers;
using BrabeMex.Mass;
using TelegramSystem;

namespace BrabeMex.Experiments
{
    public class OsmolarityCore : MonoBehaviourPun, IMass, ICraftingDataReceiver, IDataProvider, ILazyTelegram
    {
        
        public float mass = 5f;
        public float GetMass() => mass;
        
        public void AcceptData(GameObject interaction, Dictionary<string,object> data) {
            // Only set mass if it has a key with mass
            if (!PhotonNetwork.IsMasterClient || !data.ContainsKey("mass")) {
                return;
            }
            
            // The telegram name comes from nameof, matching the one registered in LazyRegister, so
            // renaming the method keeps both in step.
            photonView.SendTelegram(nameof(AcceptPotatoData), RpcTarget.AllBuffered, (float)data["mass"]);
        }

        private void AcceptPotatoData(float massValue) => mass = massValue;
        
        public string GetKey()
        {
            return "mass";
        }

        public object GetData()
        {
            return mass;
        }

        public void LazyRegister() {
            Telegram.Register(nameof(AcceptPotatoData), photonView, new System.Action<float>(AcceptPotatoData));
        }
    }
}
