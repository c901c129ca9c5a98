/*
 * Pages a help panel through slide descriptions, showing the text for a 1-based page index and a
 * "Page n/total" label, while the arrow buttons call the increase and decrease methods. In
 * crime-scene mode an extra first-slide object is shown only on page one. Resetting an activity is
 * passed on to the scene's lesson manager.
 */
using NaughtyAttributes;
using TMPro;
using UnityEngine;

public class ActivityHelpUI : MonoBehaviour
{
	[SerializeField] private ActivityUISlide[] slides;
	[SerializeField] private TextMeshProUGUI indexText;
	[SerializeField] private TextMeshProUGUI descriptionText;

	[SerializeField] private bool isLocatedInCrimeScene;
	[SerializeField, ShowIf ("isLocatedInCrimeScene")] private GameObject firstSlideText;

	/// <summary>
	/// 1-based page number that moves between 1 and slides.Length - 1 and shows slides[index - 1],
	/// so with 4 slides, pages 1 to 3 show slides 0 to 2 and the label reads "Page n/3".
	/// </summary>
	private int index = 1;

	private BelveTraLessonManager belveTraLessonManager;

	private void Awake ()
	{
		belveTraLessonManager = FindFirstObjectByType<BelveTraLessonManager> ();
	}

	private void Start ()
	{
		SetIndexText ();
		DisplayFirstSlide ();
	}

	private void DisplayFirstSlide ()
	{
		descriptionText.text = slides[0].description;
	}

	public void IncreaseSlideIndex ()
	{
		if (index < slides.Length - 1) {
			index++;
			descriptionText.text = slides[index - 1].description;
			SetIndexText ();

			if (isLocatedInCrimeScene) {
				firstSlideText.SetActive (false);
			}
		}
	}


	public void DecreaseSlideIndex ()
	{
		if (index > 1) {
			index--;
			descriptionText.text = slides[index - 1].description;
			SetIndexText ();

			if (isLocatedInCrimeScene && index == 1) {
				firstSlideText.SetActive (true);
			}
		}
	}

	private void SetIndexText ()
	{
		indexText.text = $"Page {index}/{slides.Length - 1}";
	}

	public void ResetActivity (int activityIndex)
	{
		belveTraLessonManager.ResetActivity (activityIndex);
	}
}
