/*
 * Fades a group of video controls in on pointer enter and out on pointer exit over fadeDuration,
 * advancing each fade in Update. Enter activates the group if it is hidden and restarts the timer;
 * exit only starts a fade when alpha is above zero. A finished fade-out deactivates the group.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class VideoCanvasManager : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] CanvasGroup videoControlsCanvasGroup;
    [SerializeField] float fadeDuration = 2f;

    bool isFadingIn;
    bool isFadingOut;
    /// <summary>
    /// Never assigned, so it stays 0 and the fades always run between 0 and 1.
    /// </summary>
    float startAlpha;
    float endAlpha = 1f;
    float timeElapsed;

    private void Update()
    {
        if (isFadingIn)
        {
            FadeInUI();
        }
        else if (isFadingOut)
        {
            FadeOutUI();
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!videoControlsCanvasGroup.gameObject.activeInHierarchy)
        {
            videoControlsCanvasGroup.gameObject.SetActive(true);
        }

        timeElapsed = 0;
        isFadingIn = true;
        isFadingOut = false;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Alpha 0 means the controls are already hidden, so no fade-out is needed.
        if (videoControlsCanvasGroup.alpha > 0)
        {
            timeElapsed = 0;
            isFadingOut = true;
            isFadingIn = false;
        }
    }

    void FadeInUI()
    {
        if (timeElapsed < fadeDuration)
        {
            // Each fade starts from its fixed end value, not from the current alpha, so leaving
            // halfway through a fade-in restarts from 1. With fadeDuration 2, after 0.5 s the
            // alpha is 0.25.
            videoControlsCanvasGroup.alpha = Mathf.Lerp(startAlpha, endAlpha, timeElapsed / fadeDuration);
            timeElapsed += Time.deltaTime;
        }
        else
        {
            videoControlsCanvasGroup.alpha = 1;
            isFadingIn = false;
        }
    }

    void FadeOutUI()
    {
        if (timeElapsed < fadeDuration)
        {
            print("K");
            videoControlsCanvasGroup.alpha = Mathf.Lerp(endAlpha, startAlpha, timeElapsed / fadeDuration);
            timeElapsed += Time.deltaTime;
        }
        else
        {
            videoControlsCanvasGroup.alpha = 0;
            print("DAMN");
            videoControlsCanvasGroup.gameObject.SetActive(false);
            isFadingOut = false;
        }
    }
}
