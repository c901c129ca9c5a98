/*
 * Shows one floating points label at a target position: it fades in and its text slides down, then
 * it fades out, hides itself and raises OnAnimationComplete so a pool can reuse it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
public class ParticlePointsUI : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI pointsText;
    [SerializeField] private Image pointsImage;
    [SerializeField] private Canvas canvas;
    [SerializeField] private float animationDuration = 1f;
    [SerializeField] private float initialTextYOffset = 2f;
    [SerializeField] private float initialTextXOffset = 1.3f;
    [SerializeField] private Transform textTransform;

    public event Action OnAnimationComplete;


    public void PlayAnimation(Transform targetTransform, int points)
    {
        gameObject.SetActive(true);
        transform.position = targetTransform.position;
        textTransform.localPosition = new Vector3(initialTextXOffset, initialTextYOffset, 0);
        pointsText.text = $"+{points} points";
        SetAlpha(0);

        // Cancels tweens still running on this object, so a reused label restarts its fade timing
        // instead of finishing the old one.
        LeanTween.cancel(gameObject);

        LeanTween.value(gameObject, 0f, 1f, 0.2f).setOnUpdate((float val) =>
        {
            SetAlpha(val);
        });

        // With the default offsets the text starts at (1.3, 2, 0) and slides to local Y 0 over
        // animationDuration.
        LeanTween.moveLocalY(textTransform.gameObject, 0, animationDuration)
            .setEaseOutExpo();

        // The fade out starts 2.5 s after this call and lasts 0.5 s, so the label stays visible
        // for about 3 s.
        LeanTween.value(gameObject, 1f, 0f, 0.5f).setDelay(2.5f).setOnUpdate((float val) =>
        {
            SetAlpha(val);
        }).setOnComplete(() =>
        {
            gameObject.SetActive(false);
            OnAnimationComplete?.Invoke();
        });
    }

    private void SetAlpha(float alpha)
    {
        Color textColor = pointsText.color;
        textColor.a = alpha;
        pointsText.color = textColor;

        if (pointsImage != null)
        {
            Color imageColor = pointsImage.color;
            imageColor.a = alpha;
            pointsImage.color = imageColor;
        }
    }
}
