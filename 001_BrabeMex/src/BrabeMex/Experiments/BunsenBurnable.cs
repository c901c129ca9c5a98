/*
 * Base component that holds the burner assigned to it; null means none.
 */
using UnityEngine;

namespace BrabeMex.Experiments
{
	public class BunsenBurnable : MonoBehaviour
	{
		protected BunsenBurner BunsenBurner;

		public void SetBunsenBurner(BunsenBurner b)
		{
			BunsenBurner = b;
		}
	}
}
