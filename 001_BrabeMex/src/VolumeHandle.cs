using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class VolumeHandle : MonoBehaviour
{
    public RectTransform handleImage;
    public GameObject thinBorder;
    public GameObject thickBorder;
    public TextMeshProUGUI text;
    public Slider slider;

    private float lastSliderChangeTime;
    private bool isTimerRunning;

    private void Start()
    {
        slider.onValueChanged.AddListener(UpdateVisuals);
    }

    /// <summary>
    /// Shows the value while the slider moves and hides it 0.5 to 1 second after the last change.
    /// </summary>
    private void UpdateVisuals(float volume)
    {
        // Update the text with the new volume value
        text.text = volume.ToString();

        lastSliderChangeTime = Time.time; // Record the time of the last slider change

        // Only one polling loop runs at a time; later changes just push back the close time.
        if (!isTimerRunning)
        {
            isTimerRunning = true;
            InvokeRepeating("CheckSliderChangeTime", 0.5f, 0.5f); // Start checking every 0.5 seconds whether 0.5 seconds have passed
            OpenWindow(); // Call the OpenWindow method when a slider value change is detected
        }
    }

    private void CheckSliderChangeTime()
    {
        if (Time.time - lastSliderChangeTime >= 0.5f)
        {
            isTimerRunning = false;
            CancelInvoke("CheckSliderChangeTime");
            CloseWindow(); // Call the CloseWindow method when 0.5 seconds have passed since the last slider change
        }
    }

    private void OpenWindow()
    {
        handleImage.sizeDelta = new Vector2(20, 20);
        thickBorder.SetActive(false);
        thinBorder.SetActive(true);
        text.gameObject.SetActive(true);
    }

    private void CloseWindow()
    {
        // Negative size delta makes the handle smaller than its anchored area, the resting look.
        handleImage.sizeDelta = new Vector2(-10, -10);
        thickBorder.SetActive(true);
        thinBorder.SetActive(false);
        text.gameObject.SetActive(false);
    }
}
