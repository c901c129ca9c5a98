/*
 * Blinks a UI Image while shown. Update counts upTime down, hides the image once it goes negative,
 * then counts downTime down and re-enables it, resetting both to 0.5 seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class Caret : MonoBehaviour {

	public Vector3 startLocalPosition { get; private set; }

	private float startUpTime = 0.5f;
	private float startDownTime = 0.5f;
	private Image image;
	private bool isShowing;
	private bool isInitialized;
	private float upTime;
	private float downTime;

	private void Start() {
		isInitialized = true;
		image = GetComponent<Image>();
		startLocalPosition = transform.localPosition;
	}
	
	private void Update() {
		if(!isShowing)
			return;

		upTime -= Time.deltaTime;

		if(upTime < 0) {
			image.enabled = false;

			downTime -= Time.deltaTime;

			if(downTime < 0) {
				image.enabled = true;
				upTime = startUpTime;
				downTime = startDownTime;
			}
		}
	}

	public void SetShown(bool show) {
		isShowing = show;
		// With both timers at -1, the first Update after showing hides and then re-enables the
		// image at once, so the caret appears immediately. Start is called below so the image is
		// cached even if Start has not run yet.
		upTime = -1;
		downTime = -1;

		if(!isShowing) {
			if(!isInitialized)
				Start();
			
			image.enabled = false;
		}
	}
}
