using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Slides a handle, recolours a background and moves a label to show subtitle state, and forwards
/// each flip to the subtitle controller.
/// </summary>
public class SubtitlesToggle : MonoBehaviour
{
    [SerializeField] private SubtitleController subtitleController;

    // For moving toggle
    [Header("For moving toggle")]
    [SerializeField] private Button toggleButton;
    [SerializeField] private RectTransform handle;
    [SerializeField] private Image toggleBackground;
    [SerializeField] private TextMeshProUGUI label;

    [SerializeField] private Color offColor = Color.gray; // Color when toggle is off
    [SerializeField] private Color onColor = Color.green; // Color when toggle is on
    [SerializeField] private float animationDuration = 0.25f; // Duration of the toggle animation

    private Vector2 offPosition; // Off state position (left side)
    private Vector2 onPosition;  // On state position (right side)
    /// <summary>
    /// Starts true, so the first click turns subtitles off; Start never calls the controller, so
    /// its initial state is whatever it already holds.
    /// </summary>
    private bool isOn = true;     // To track toggle state

    private float labelOffPositionX = 19.2f; // Position for OFF on label
    private float labelOnPositionX = -3.4f;  // Position for ON on label

    [Button(nameof(Toggle))]
    private void ToggleTest()
    {
        Toggle();
    }

    private void Start()
    {
        // Store the starting positions for the off and on states for the moving toggle
        onPosition = handle.anchoredPosition;
        // The off position is derived from the scene-placed handle, so the handle must start on
        // the right (on) side; e.g. a handle at x = 20 gives an off position of x = -17.5.
        offPosition = new Vector2(handle.anchoredPosition.x - 37.5f, handle.anchoredPosition.y);

        // Ensure the toggle starts in the correct position/state
        SetToggleState(isOn);

        // Add listener to the button to toggle when clicked
        toggleButton.onClick.AddListener(Toggle);
    }

    /// <summary>
    /// Flips state before animating, so the branch below describes the new state, not the old one.
    /// </summary>
    public void Toggle()
    {
        // Move the handle and change color based on the toggle state
        isOn = !isOn;

        if (isOn)
        {
            // Move handle to ON position
            LeanTween.move(handle, onPosition, animationDuration).setEase(LeanTweenType.easeInOutQuad);
            // Animate the background color change using LeanTween
            LeanTween.color(toggleBackground.rectTransform, onColor, animationDuration);
            // Move label to ON position
            LeanTween.moveLocalX(label.gameObject, labelOnPositionX, animationDuration).setEase(LeanTweenType.easeInOutQuad);
            // Enable subtitles
            subtitleController.SetSubtitlesActive(true);
        }
        else
        {
            // Move handle to OFF position
            LeanTween.move(handle, offPosition, animationDuration).setEase(LeanTweenType.easeInOutQuad);
            // Animate the background color change using LeanTween
            LeanTween.color(toggleBackground.rectTransform, offColor, animationDuration);
            // Move label to OFF position
            LeanTween.moveLocalX(label.gameObject, labelOffPositionX, animationDuration).setEase(LeanTweenType.easeInOutQuad);
            // Disable subtitles
            subtitleController.SetSubtitlesActive(false);
        }

        // Label text is fixed English, unlike the localized strings on the results page.
        label.text = isOn ? "On" : "Off";
    }

    /// <summary>
    /// Snaps without tweening; used at startup so the first frame already matches isOn.
    /// </summary>
    private void SetToggleState(bool toggleState)
    {
        // Change handle position and background color immediately 
        handle.anchoredPosition = toggleState ? onPosition : offPosition;
        toggleBackground.color = toggleState ? onColor : offColor;

        label.rectTransform.localPosition = new Vector3 (toggleState ? labelOnPositionX : labelOffPositionX, label.rectTransform.localPosition.y, label.rectTransform.localPosition.z);
    }
}
