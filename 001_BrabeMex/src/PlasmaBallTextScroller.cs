/*
 * Moves a RectTransform vertically between evenly spaced Y positions at random intervals. Awake
 * counts how many steps fit between startY and maxY, places the rect on the first and schedules a
 * hop. Update starts each hop on unscaled time. Each hop tweens 0..1, and the update callback adds
 * fading noise, sine jitter and an optional overshoot to a straight lerp. The completion callback
 * then snaps the rect to the target Y. Unscaled time keeps it moving while timeScale is zero.
 */
using UnityEngine;

    public class PlasmaBallTextScroller : MonoBehaviour
    {
        [Header("Target")]
        [SerializeField] private RectTransform rect;

        [Header("Grid")]
        [SerializeField] private float startY = -395f;
        [SerializeField] private float maxY = 310f;
        [SerializeField] private float step = 88f;
        [SerializeField] private bool avoidSameStepTwice = true;

        [Header("Timing")]
        [SerializeField] private float minInterval = 0.4f;
        [SerializeField] private float maxInterval = 1.4f;

        [Header("Tween")]
        [SerializeField] private float minDuration = 0.15f;
        [SerializeField] private float maxDuration = 0.5f;
        [SerializeField] private LeanTweenType easeType = LeanTweenType.easeInOutSine;

        [Header("Chaos Path")]
        [SerializeField]
        private float chaosAmplitude = 20f;

        [SerializeField]
        private float chaosNoiseSpeed = 7f;

        [SerializeField]
        private float chaosSineSpeed = 24f;

        [SerializeField]
        private float chaosFalloffPower = 2.5f;

        [Header("Overshoot")]
        [Range(0f, 1f)]
        [SerializeField] private float overshootChance = 0.2f;

        [SerializeField] private float overshootAmount = 24f;

        private int stepCount;
        private int currentIndex;
        private float nextHopTime;
        private int tweenId = -1;
        private float noiseSeed;

        private void Awake()
        {
            if (!rect)
                rect = GetComponent<RectTransform>();

            // With the defaults, (310 - -395) / 88 = 8.01, floored to 8 plus 1 gives 9 steps from
            // -395 to 309.
            stepCount = Mathf.FloorToInt((maxY - startY) / step) + 1;
            noiseSeed = Random.Range(-1000f, 1000f);

            currentIndex = 0;
            ApplyY(GetYForIndex(currentIndex));
            ScheduleNextHop();
        }

        private void OnDisable()
        {
            if (tweenId != -1 && LeanTween.isTweening(tweenId))
                LeanTween.cancel(tweenId);
        }

        private void Update()
        {
            if (Time.unscaledTime >= nextHopTime)
                JumpToRandomStep();
        }

        private void JumpToRandomStep()
        {
            // The integer Range excludes its maximum, giving indices 0..stepCount-1.
            int nextIndex = Random.Range(0, stepCount);

            if (avoidSameStepTwice && stepCount > 1)
            {
                // The stepCount > 1 check matters, because with one step this loop could never
                // find a different index.
                while (nextIndex == currentIndex)
                    nextIndex = Random.Range(0, stepCount);
            }

            // Starts from the previous grid Y, not the on-screen Y, so a hop that cut short an
            // earlier tween begins with a jump.
            float fromY = GetYForIndex(currentIndex);
            float toY = GetYForIndex(nextIndex);
            currentIndex = nextIndex;

            float duration = Random.Range(minDuration, maxDuration);
            // At a chance of 0.2, roughly one hop in five overshoots.
            bool doOvershoot = Random.value < overshootChance;

            // Cancels the running tween so that two callbacks never write Y at once.
            if (tweenId != -1 && LeanTween.isTweening(tweenId))
                LeanTween.cancel(tweenId);

            // Each hop gets a randomized path.
            tweenId = LeanTween.value(gameObject, 0f, 1f, duration)
                .setEase(easeType)
                .setOnUpdate((float t) =>
                {
                    // Base path from A to B
                    float baseY = Mathf.Lerp(fromY, toY, t);

                    // Wobble fades out near destination
                    float falloff = Mathf.Pow(1f - t, chaosFalloffPower);

                    // Random jitter using Perlin noise on Y only
                    float noiseY = (Mathf.PerlinNoise(noiseSeed, Time.unscaledTime * chaosNoiseSpeed) - 0.5f) * 2f;
                    float sineY = Mathf.Sin((Time.unscaledTime + noiseSeed) * chaosSineSpeed);

                    // Noise is weighted 70/30 with the sine; at t = 0.5 the falloff is 0.5^2.5 ≈
                    // 0.18, so the jitter peaks near 3.5 units with amplitude 20.
                    float chaos = (noiseY * 0.7f + sineY * 0.3f) * chaosAmplitude * falloff;

                    // Optional overshoot bump then settle
                    float overshoot = 0f;
                    // Sin(PI t) is 0 at both ends and 1 at the midpoint; with the falloff, an
                    // amount of 24 gives about 4.2 units of bump at t = 0.5.
                    if (doOvershoot)
                    {
                        // Peaks once, settles to 0 by end
                        overshoot = Mathf.Sin(Mathf.PI * t) * overshootAmount * falloff;
                    }

                    ApplyY(baseY + chaos + overshoot);
                })
                .setOnComplete(() =>
                {
                    ApplyY(toY); // end snapped on grid
                })
                .id;

            // Timed from the start of the hop, so an interval shorter than the duration (0.4 s vs
            // 0.5 s) cancels this tween early.
            ScheduleNextHop();
        }

        private void ScheduleNextHop()
        {
            nextHopTime = Time.unscaledTime + Random.Range(minInterval, maxInterval);
        }

        private float GetYForIndex(int index) => startY + index * step;

        private void ApplyY(float y)
        {
            Vector2 pos = rect.anchoredPosition;
            pos.y = y;
            rect.anchoredPosition = pos;
        }
    }
