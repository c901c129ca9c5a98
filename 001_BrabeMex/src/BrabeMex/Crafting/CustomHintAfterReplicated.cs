/*
 * Shows a custom hint: replicated data of exactly two strings headed "Custom Hint" sets the hint
 * text to the second.
 */
using TMPro;
using UnityEngine;

namespace BrabeMex.Crafting
{
	public class CustomHintAfterReplicated : MonoBehaviour, IReplicatedDataReceiver
	{
		[SerializeField] private TextMeshProUGUI hint;

		public void AcceptReplicationData(string[] data)
		{
			if (data.Length == 2 && data[0].Equals("Custom Hint"))
			{
				hint.text = data[1];
			}
		}
	}
}
