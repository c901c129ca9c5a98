/*
 * Plays one sprite sequence in step on several SpriteRenderers, advancing a shared frame index
 * each time frameRate seconds have passed.
 */
using UnityEngine;
using UnityEngine.UI;

public class MultiSpriteAnimator : MonoBehaviour
{
    public SpriteRenderer[] squiggles; // All instances
    public Sprite[] animationFrames;

    [SerializeField] private float frameRate = 0.1f; // Change animation speed

    private float timer;
    private int frameIndex;

    void Update()
    {
        timer += Time.deltaTime;
        if (timer >= frameRate)
        {
            // Resetting the timer to 0 drops any overshoot. The first tick shows frame 1, and with
            // 4 frames index 3 wraps to 0. animationFrames must hold at least one sprite.
            timer = 0;
            frameIndex = (frameIndex + 1) % animationFrames.Length;

            foreach (SpriteRenderer squiggle in squiggles)
            {
                squiggle.sprite = animationFrames[frameIndex];
            }
        }
    }

    public void SetFrameRate(float newRate)
    {
        frameRate = newRate;
    }
}
