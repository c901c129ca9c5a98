using UnityEngine;
using UnityEngine.UI;
using NaughtyAttributes;

/// <summary>
/// Moves one shared asterisk and underline to whichever button is hovered, and loops the asterisk's
/// sprite frames at 7 fps.
/// </summary>
public class AsteriskUnderlineManager : MonoBehaviour
{
    [SerializeField]
    private Transform asteriskTransform;
    [SerializeField]
    private Image asteriskImage;
    [SerializeField]
    private Sprite[] asteriskKeyframes;

    [SerializeField] private LeanTweenType underlineEase = LeanTweenType.easeOutCubic;
    [SerializeField] private float underlineAnimTime = 0.3f;
    /// <summary>
    /// The full underline width. It must match the scale the underline is authored at.
    /// </summary>
    private readonly float targetXScale = 0.11729565f / 5f;
    [SerializeField]
    private Transform underlineTransform;
    [SerializeField] private HoverUIEvent[] buttonsOnPage;

    // Offsets to position elements relative to the hovered button
    private const float asteriskXOffset = 15.12f;
    private const float underlineXOffset = 10.97f;
    private const float underlineYOffset = 3.86f;

    private const int FRAME_RATE = 7;
    private int currentFrame;
    private float timer;
    private float frameDuration;
    private HoverUIEvent currentHoveredButton;

    private void Awake()
    {
        // Calculate seconds per frame based on 7 FPS
        frameDuration = 1f / FRAME_RATE;

        // Register hover events for all buttons
        foreach (var button in buttonsOnPage)
        {
            // These handlers are never removed, so the buttons must not outlive this manager.
            button.OnHoverEnter += OnButtonHover;
            button.OnHoverExit += OnButtonHoverExit;
        }

        // Start hidden until a button is hovered
        asteriskTransform.gameObject.SetActive(false);
        underlineTransform.gameObject.SetActive(false);
    }

    private void Update()
    {
        // Only animate the asterisk while it's visible
        if (!asteriskTransform.gameObject.activeSelf || asteriskKeyframes.Length == 0)
            return;

        timer += Time.deltaTime;
        if (timer >= frameDuration)
        {
            // Subtracting keeps leftover time so the rate stays steady. Only one frame advances
            // per Update, even after a long hitch.
            timer -= frameDuration;
            // Advance to next frame (looping)
            currentFrame = (currentFrame + 1) % asteriskKeyframes.Length;
            asteriskImage.sprite = asteriskKeyframes[currentFrame];
        }
    }

     //Called when a button is hovered. Positions the asterisk and underline to the left of that button and plays the underline animation.
    private void OnButtonHover(HoverUIEvent  element)
    {
        // Ignore if already hovering the same button
        if (currentHoveredButton == element)
            return;

        currentHoveredButton = element;

        Vector3 buttonPos = element.transform.localPosition;

        // Position asterisk and underline relative to this button
        asteriskTransform.localPosition = buttonPos - new Vector3(asteriskXOffset, 0, 0);
        underlineTransform.localPosition = buttonPos - new Vector3(underlineXOffset, underlineYOffset, 0);

        // Show elements
        asteriskTransform.gameObject.SetActive(true);
        underlineTransform.gameObject.SetActive(true);

        // Play growing animation
        PlayUnderlineAnimation();
    }

    //Called when the cursor leaves the hovered button. Hide asterisk and underline if this was the active button.
    private void OnButtonHoverExit(HoverUIEvent element)
    {
        // Only hide if this is the currently hovered button
        if (currentHoveredButton == element)
        {
            currentHoveredButton = null;
            asteriskTransform.gameObject.SetActive(false);
            underlineTransform.gameObject.SetActive(false);
        }
    }

    //Animates the underline growing from zero width to its full width.
    [Button]
    public void PlayUnderlineAnimation()
    {
        // Cancel any current tweens on this GameObject
        LeanTween.cancel(gameObject);

        Vector3 currentScale = underlineTransform.localScale;
        Vector3 startScale = new Vector3(0, currentScale.y, currentScale.z);
        Vector3 endScale = new Vector3(targetXScale, currentScale.y, currentScale.z);

        // Start from zero scale
        underlineTransform.localScale = startScale;

        // Animate to the full width
        LeanTween.scale(underlineTransform.gameObject, endScale, underlineAnimTime)
                    .setEase(underlineEase);
    }
}
