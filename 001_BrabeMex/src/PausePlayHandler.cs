using UnityEngine;

/// <summary>
/// Plain class with no MonoBehaviour, so Unity does not fill in these serialized fields unless it
/// is embedded in a serialized object.
/// </summary>
public class PausePlayHandler
{
	[SerializeField]
	private GameObject PauseButton;

	[SerializeField]
	private GameObject PlayButton;

	public void SetPauseActive()
	{
		PauseButton.gameObject.SetActive(false);
	}


	public void SetPlayActive()
	{
		PlayButton.gameObject.SetActive(false);
	}

}
