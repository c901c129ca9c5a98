/*
 * Shows a colored stain that moves along a gradient while a timed process runs. The master client
 * reads the "reagent" entry from crafting data and sends it as a buffered telegram, so every
 * client runs AcceptStain, late joiners included. AcceptStain picks the direction and reveals both
 * stain renderers, and OnTick then recolors them from the process progress.
 */
using System.Collections.Generic;
using Photon.Pun;
using TelegramSystem;
using Tickable;
using UnityEngine;
using BrabeMex.Crafting;

namespace BrabeMex.Experiments
{
    public class PaperStain : MonoBehaviourPun, ITickReceiver, ICraftingDataReceiver, ILazyTelegram
    {
        [SerializeField]    private MeshRenderer stain1;
        [SerializeField]    private MeshRenderer stain2;
        [SerializeField]    private Gradient stainColor;

        private bool     _oil;
        /// <summary>
        /// Gradient position. It starts at the midpoint 0.5, so the color shown when the stain is
        /// accepted sits halfway between both ends.
        /// </summary>
        private float    _t      = 0.5f;
        
        #region Public Methods
        #region ILazyTelegram
        public void LazyRegister()
        {
            Telegram.Register("accept_stain", photonView, AcceptStain);
        }
        #endregion
        #region ITick
        public void OnTick(float time, float progress, float multiplier)
        {
            // Vegetable oil moves the stain from 0.5 toward 1, and any other reagent moves it from
            // 0.5 toward 0. At progress 0.5 that gives 0.75 for oil and 0.25 otherwise.
            _t = (_oil
                ? Mathf.Lerp(0.5f, 1f, progress)
                : 1 - Mathf.Lerp(0.5f, 1f, progress)
            );

            stain1.material.color = stainColor.Evaluate(_t);
            stain2.material.color = stainColor.Evaluate(_t);
        }

        public void OnStart(float multiplier)
        {
            
        }

        public void OnFinished(float time, float multiplier)
        {
            LabReport.Instance.AddWithTimeStamp("Completed FAT test");
        }
        #endregion
        #region ICraftingDataReceiver

        public void AcceptData(GameObject interaction, Dictionary<string, object> data)
        {
            if (!PhotonNetwork.IsMasterClient || !data.ContainsKey("reagent"))
                return;
            
            photonView.SendTelegram("accept_stain", RpcTarget.AllBuffered, (string) data["reagent"]);
        }

        private void AcceptStain(string data)
        {
            // Any reagent string other than exactly "vegetable_oil" counts as the non-oil
            // direction.
            _oil = data == "vegetable_oil";

            VXRLModuleCompletion.CompleteObjective(3);

            stain1.gameObject.SetActive(true);
            stain2.gameObject.SetActive(true);
            stain1.material.color = stainColor.Evaluate(_t);
            stain2.material.color = stainColor.Evaluate(_t);
        }
        #endregion
        #endregion
    }
}
