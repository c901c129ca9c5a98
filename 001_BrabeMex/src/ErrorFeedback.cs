/*
 * Flashes a sprite that fades out and then hides its own GameObject. Trigger activates the object
 * and restarts the countdown. Update then lowers alpha linearly from 1 to 0, so with totalDuration
 * 2 and 1 second left alpha is 0.5. Once the countdown reaches zero the object is deactivated.
 */
using UnityEngine;

public class ErrorFeedback : MonoBehaviour
{
    [SerializeField]
    SpriteRenderer spriteRenderer;
    [SerializeField]
    private float totalDuration;
    private float currentDuration;
    private Color originalColor;

    private void Start()
    {
        // Check if sprite renderer was assigned
        if (spriteRenderer == null)
        {
            Debug.LogError("SpriteRenderer not assigned!");
            this.enabled = false;
            return;
        }

        // Store the original color
        originalColor = spriteRenderer.color;
    }

    /// <summary>
    /// Triggers the flash sequence
    /// </summary>
    public void Trigger()
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
        // If a parent is inactive, activating this object cannot make Update run, so it is
        // switched back off and the countdown is not started.
        if (!gameObject.activeInHierarchy)
        {
            gameObject.SetActive(false);
            return;
        }

        // Reset duration
        currentDuration = totalDuration;
    }

    private void Update()
    {
        if (currentDuration > 0)
        {
            currentDuration -= Time.deltaTime;
            if (currentDuration < 0) currentDuration = 0;

            var frac = (currentDuration) / totalDuration;
            // Update alpha
            Color newColor = originalColor;
            // Alpha comes only from the remaining fraction, so the stored color's own alpha is not
            // used.
            newColor.a = frac;
            spriteRenderer.color = newColor;
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}
