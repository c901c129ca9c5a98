/*
 * Sets up an enzyme reaction from crafting data: a buffer fluid name and a graph asset. The master
 * client forwards both through a buffered telegram so every client, including later joiners,
 * applies them. Applying them sets the pH from the fluid, with 7 as the fallback, shows the
 * matching buffer object and logs the reaction. On each tick, a label shows the pH and an O2
 * percentage sampled from the graph curve at the tick progress. The graph and pH are also
 * serialized through Photon.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using TelegramSystem;
using Tickable;
using TMPro;
using UnityEngine;
using BrabeMex.Crafting;
using BrabeMex.Data_Providers;
using BrabeMex.Fluids;
using BrabeMex.Misc;
using BrabeMex.Tickable;

namespace BrabeMex.Experiments
{
	public class EnzymeReaction : MonoBehaviourPun, ICraftingDataReceiver, ITickReceiver, IPunObservable, ILazyTelegram
	{
		[SerializeField, Header("UI")] private TextMeshProUGUI display;
		
		[SerializeField, Header("Buffer Solution")]
		private GameObject four;
		[SerializeField] private GameObject seven;
		[SerializeField] private GameObject ten;

		private float _ph;
		
		private GraphAsset _graph = null;

		public void LazyRegister()
		{
			Telegram.Register("AcceptEnzymeData", photonView, new Action<string, GraphAsset>(AcceptEnzymeData));
		}

		public void AcceptData(GameObject interaction, Dictionary<string, object> data)
		{
			// Only the master forwards the data, and data missing either key is dropped.
			if (!PhotonNetwork.IsMasterClient) return;
			if (!data.ContainsKey("buffer") || !data.ContainsKey("graph")) return;
			
			// AllBuffered keeps the telegram for players who join later, so they also receive the
			// buffer and graph.
			photonView.SendTelegram("AcceptEnzymeData", RpcTarget.AllBuffered, (string)data["buffer"], data["graph"] as GraphAsset);
		}

		private void AcceptEnzymeData(string dataBuffer, GraphAsset dataGraph)
		{
			_ph = FluidManager.Instance.GetFluid(dataBuffer).TryGetPh(out float result) ? result : 7f;
			_graph = dataGraph;
			
			UpdateSolution();
			UpdateText(0f);
			
			LabReport.Instance.AddWithTimeStamp($"Enzyme reaction with pH value of {_ph}");
		}
		
		private void UpdateText(float progress)
		{
			if (!_graph) return;

			// The curve is sampled at tick progress, so its time axis runs from 0 to 1; the sub
			// tags are TextMeshPro rich text for the subscript 2.
			display.text = ("pH: " + _ph + "\n" + "O<sub>2</sub>: " + _graph.curve.Evaluate(progress).GetTruncatedDecimalString() + "%");
		}

		private void UpdateSolution()
		{
			// The pH must equal 4, 7 or 10 exactly; any other value, such as 6.5, logs an error
			// and shows no buffer object.
			switch (_ph)
			{
				case 4f:
					four.SetActive(true);
					break;
				case 7f:
					seven.SetActive(true);
					break;
				case 10f:
					ten.SetActive(true);
					break;
				default:
					Debug.LogError($"Unexpected ph value \"{_ph}\"");
					break;
			}
		}

		public void OnTick(float time, float progress, float multiplier)
		{
			UpdateText(progress);
		}

		public void OnStart(float multiplier) { }

		public void OnFinished(float time, float multiplier)
		{
			if (_ph == 4f) four.SetActive(true);
			else if (_ph == 7f) seven.SetActive(true);
			else if (_ph == 10f) ten.SetActive(true);
			else Debug.LogError($"Unexpected ph value \"{_ph}\"");
		}

		public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
		{
			if (stream.IsWriting)
			{
				stream.SendNext(_graph);
				stream.SendNext(_ph);
			}
			else if (stream.IsReading)
			{
				GraphAsset newGraph = (GraphAsset)stream.ReceiveNext();
				// A graph that is already set is kept, so the received one only fills an empty
				// slot.
				if (!_graph) _graph = newGraph;
				_ph = (float)stream.ReceiveNext();
				// This runs on every received update; it only activates objects and never
				// deactivates them.
				UpdateSolution();
			}
		}
	}
}
