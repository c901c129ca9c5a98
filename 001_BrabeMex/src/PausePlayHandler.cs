using UnityEngine;

/// <summary>
/// A component, so Unity fills in these serialized fields from the scene.
/// </summary>
public class PausePlayHandler : MonoBehaviour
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
