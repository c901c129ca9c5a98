/*
 * Drives a UI Slider from 0 to 1 as a playback position over totalDuration seconds. It also shows
 * a hover preview and an elapsed / total time label. Starting, resuming, seeking and releasing a
 * drag all work out the seconds left as (1 - value) * totalDuration and run LerpTimeline for that
 * long, so the slider reaches 1 exactly at the end. currentLerpCoroutine and paused hold the
 * shared play state. Start must run before any other call, because it fetches the Slider.
 * OnTimelinePositionChanged reports a new position to listeners after each seek.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace AIPlayer
{
    public class TimelineSlider : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [Header("References")]
        public RectTransform hoverRect;
        public Image hoverImage;
        public RectTransform timeRect;
        public TextMeshProUGUI totalTimeTracker;

        [Header("Events")]
        public UnityEvent onPointerEnter;
        public UnityEvent onPointerExit;

        /// <summary>
        /// Fetched in Start, so every method that reads it needs Start to have run.
        /// </summary>
        private Slider slider;
        private RectTransform sliderRect;
        /// <summary>
        /// Holds the running LerpTimeline, if any. Each path that starts a new one stops the old
        /// one first, so two lerps never move the slider together.
        /// </summary>
        private Coroutine currentLerpCoroutine;
        private bool isHovering = false;
        private string totalTime;
        /// <summary>
        /// While true, Update stops rewriting the time label, leaving the last value shown.
        /// </summary>
        private bool paused = false;
        /// <summary>
        /// Makes only the first StartTimeline reset the slider to 0, until
        /// ResetTimelineInitialization clears it.
        /// </summary>
        private bool initialized = false;

        public bool IsDragging => isDragging;

        void Start()
        {
            slider = GetComponent<Slider>();
            // Uses the default 100 s until SetTotalDuration runs; 100 formats as "1:40".
            totalTime = FormatTime(Mathf.RoundToInt(totalDuration));
            sliderRect = slider.GetComponent<RectTransform>();
        }

        private bool isDragging = false;

        public void OnPointerUp(PointerEventData pointerEventData)
        {
            if (!slider.interactable) return;

            Debug.Log("TimlineSlider: OnPointerUp()");
            isDragging = false;
            float currentValue = slider.value;
            // Seconds left at the normal rate: a value of 0.25 with 120 s total gives 90 s, so the
            // lerp keeps a speed of one full width per totalDuration.
            float remainingValue = (1 - currentValue) * totalDuration;

            if (currentLerpCoroutine != null)
            {
                StopCoroutine(currentLerpCoroutine);
                currentLerpCoroutine = null;
            }

            // Under 0.0001 s left, the release counts as reaching the end: the slider snaps to 1
            // and is marked paused.
            if (remainingValue > 0.0001f)
            {
                currentLerpCoroutine = StartCoroutine(LerpTimeline(slider.value, 1f, remainingValue));
                paused = false;
            }
            else
            {
                slider.value = 1f;
                paused = true;
            }

            // Listeners hear a position only after a release or SetTimelineValue, never during the
            // lerp.
            OnTimelinePositionChanged?.Invoke(slider.value);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (!slider.interactable) return;
            
            Debug.Log("TimlineSlider: OnPointerDown()");
            isDragging = true;

            if (currentLerpCoroutine != null)
            {
                StopCoroutine(currentLerpCoroutine);
            }
        }

        public void OnPointerEnter(PointerEventData pointerEventData)
        {
            if (!slider.interactable) return;

            onPointerEnter.Invoke();
            isHovering = true;
        }

        public void OnPointerExit(PointerEventData pointerEventData)
        {
            // Not gated on interactable, so the hover fill is cleared on every exit.
            onPointerExit.Invoke();
            isHovering = false;
            hoverImage.fillAmount = 0;
        }

        void Update()
        {
            if (isHovering)
            {
                // Without a mouse the point defaults to (0, 0); a null camera is what the
                // conversion expects for a screen-space overlay canvas.
                Vector2 mousePosition = UnityEngine.InputSystem.Mouse.current != null ? UnityEngine.InputSystem.Mouse.current.position.ReadValue() : Vector2.zero;

                RectTransformUtility.ScreenPointToLocalPointInRectangle(hoverRect, mousePosition, null, out Vector2 localMousePos);
                // InverseLerp clamps to 0..1, so the fill stays within the bar; the time label
                // sits 10 units right of the pointer.
                float normalizedXPosition = Mathf.InverseLerp(hoverRect.rect.xMin, hoverRect.rect.xMax, localMousePos.x);
                hoverImage.fillAmount = normalizedXPosition;

                timeRect.anchoredPosition = new Vector2(
                    (normalizedXPosition * hoverRect.rect.width) + 10,
                    timeRect.anchoredPosition.y
                );
            }

            if (!paused)
            {
                // Example: 125 s total at a value of 0.4 gives 50 s, shown as "0:50 / 2:05".
                totalTimeTracker.text = FormatTime(Mathf.RoundToInt(totalDuration * slider.value)) + " / " + totalTime;
            }
        }

        public float GetTimelineValue()
        {
            return slider.value;
        }

        /// <summary>
        /// Seeks to value and plays on by the same remaining-time rule as a release. It then
        /// notifies listeners and re-enables input.
        /// </summary>
        public void SetTimelineValue(float value)
        {
            if (currentLerpCoroutine != null)
            {
                StopCoroutine(currentLerpCoroutine);
                currentLerpCoroutine = null;
            }

            slider.value = value;
            float remainingValue = (1 - slider.value) * totalDuration;
            Debug.Log("TimelineSlider: Slider value set to " + slider.value);

            if (remainingValue > 0.0001f)
            {
                currentLerpCoroutine = StartCoroutine(LerpTimeline(slider.value, 1f, remainingValue));
                paused = false;
            }
            else
            {
                slider.value = 1f;
                paused = true;
            }

            OnTimelinePositionChanged?.Invoke(slider.value);
            slider.interactable = true;
        }

        /// <summary>
        /// A lerp already running keeps the duration it started with, so set this before
        /// StartTimeline.
        /// </summary>
        public void SetTotalDuration(float duration)
        {
            totalDuration = duration;
            totalTime = FormatTime(Mathf.RoundToInt(totalDuration));
            totalTimeTracker.text = FormatTime(0) + " / " + totalTime;
        }

        public void StartTimeline()
        {
            Debug.Log("TimelineSlider: StartTimeline()");

            if (!initialized)
            {
                slider.value = 0f;
                initialized = true;
            }

            // If paused, always restart from the current value to avoid resuming into near-tiny durations.
            StartOrRestartLerpFromCurrentValue();

            slider.interactable = true;
        }

        public void StopTimeline()
        {
            if (currentLerpCoroutine != null)
            {
                StopCoroutine(currentLerpCoroutine);
                currentLerpCoroutine = null;
            }

            paused = true;
        }

        /// <summary>
        /// Does nothing while a lerp is running and not paused; otherwise it restarts the lerp from
        /// the current value.
        /// </summary>
        public void ResumeTimeline()
        {
            if (!paused && currentLerpCoroutine != null)
            {
                return;
            }

            StartOrRestartLerpFromCurrentValue();
        }

        private void StartOrRestartLerpFromCurrentValue()
        {
            if (currentLerpCoroutine != null)
            {
                StopCoroutine(currentLerpCoroutine);
                currentLerpCoroutine = null;
            }

            float remainingValue = (1 - slider.value) * totalDuration;
            if (remainingValue > 0.0001f)
            {
                currentLerpCoroutine = StartCoroutine(LerpTimeline(slider.value, 1f, remainingValue));
                paused = false;
            }
            else
            {
                slider.value = 1f;
                paused = true;
            }
        }

        public void SetTimelineInteractable(bool interactable)
        {
            slider.interactable = interactable;
        }

        /// <summary>
        /// Uses scaled Time.deltaTime, so a time scale of 0 holds the slider still. The final
        /// assignment lands exactly on endValue. Clearing the handle lets later checks see that no
        /// lerp is running. paused stays false, so the label keeps updating at the end.
        /// </summary>
        IEnumerator LerpTimeline(float startValue, float endValue, float lerpDuration)
        {
            Debug.Log("TimelineSlider: LerpTimeline(" + startValue + ", " + endValue + ", " + lerpDuration + ")");
            float timeElapsed = 0f;
            slider.value = startValue;

            while (timeElapsed < lerpDuration)
            {
                slider.value = Mathf.Lerp(startValue, endValue, timeElapsed / lerpDuration);
                timeElapsed += Time.deltaTime;
                yield return null;
            }

            slider.value = endValue;
            currentLerpCoroutine = null;
        }

        /// <summary>
        /// 65 gives "1:05"; seconds are padded to two digits, minutes are not.
        /// </summary>
        public string FormatTime(int totalSeconds)
        {
            int minutes = totalSeconds / 60;
            int seconds = totalSeconds % 60;
            return $"{minutes}:{seconds:00}";
        }

        public float GetCurrentTime()
        {
            return slider.value * totalDuration;
        }

        public void ResetTimelineInitialization()
        {
            initialized = false;
        }

        /// <summary>
        /// Stays 100 until SetTotalDuration replaces it.
        /// </summary>
        private float totalDuration = 100f;  // Default timeline duration
        public System.Action<float> OnTimelinePositionChanged;
    }
}
