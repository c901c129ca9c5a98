using UnityEngine;

/// <summary>
/// Local settings for spawning finger indicators per tracked hand.
/// </summary>
[System.Serializable]
public class FingerSpawnSettings
{
	[SerializeField] bool thumb = true;
	[SerializeField] bool index = true;
	[SerializeField] bool middle = true;
	[SerializeField] bool ring = true;
	[SerializeField] bool pinky = true;

	/// <summary>
	/// Slots run index, middle, ring, pinky, thumb, matching the finger difference order in the
	/// gesture writer; any other index returns false so it is never spawned.
	/// </summary>
	public bool IsEnabled(int fingerIndex)
	{
		switch (fingerIndex)
		{
			case 0: return index;
			case 1: return middle;
			case 2: return ring;
			case 3: return pinky;
			case 4: return thumb;
			default: return false;
		}
	}
}
