/*
 * Tracks shaking progress while the object is held. Grab and Release count hands and enable the
 * component only while at least one is holding, and enabling resets progress. OnShake adds to a
 * clamped 0–1 shake value. Each change fires onChanged and picks a translated label for the
 * display. Reaching 1 fires onComplete and disables the component, and dropping back from 1 fires
 * onCompleteLost.
 */
using System.Collections.Generic;
using TMPro;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;

public class CheckIncapacition : MonoBehaviour
{
    [SerializeField] Animator animator;

    [System.Serializable]
    public class LocalizedFloatString
    {
        public float Float;
        public VXRLTranslation Translation;
    }

    //Management
    [SerializeField, Range(0.001f, 5)]
    float shakeRate = 1f;

    private float startRate = 1;

    [ReorderableList]
    public List<LocalizedFloatString> displayStrings = new List<LocalizedFloatString>();

    /// <summary>
    /// Hashed once so each SetBool call reuses the id instead of the name.
    /// </summary>
    int ANIMATOR_PARAMETER = Animator.StringToHash("Enabled");

    [SerializeField] UnityEvent onEnable = new UnityEvent();
    [SerializeField] UnityEvent onDisable = new UnityEvent();

    //SHAKE
    [SerializeField, Range(0, 1), ReadOnly] float shakeValue;

    [SerializeField] FloatEvent onChanged = new FloatEvent();
    [SerializeField] UnityEvent onComplete = new UnityEvent();
    [SerializeField] UnityEvent onCompleteLost = new UnityEvent();

    // DISPLAY
    [SerializeField] TextMeshProUGUI textDisplay;

    int hands;
    /// <summary>
    /// Turning enabled on runs OnEnable, so the first grab resets the shake value and the rate.
    /// </summary>
    public void Grab()
    {
        hands++;

        if (hands > 0)
            enabled = true;
    }


    public void Release()
    {
        hands--;

        if (hands <= 0)
            enabled = false;
    }

    private void OnEnable()
    {
        Reset();
        animator.SetBool(ANIMATOR_PARAMETER, true);
    }

    private void OnDisable()
    {
        animator.SetBool(ANIMATOR_PARAMETER, false);
    }

    private void Awake()
    {
        animator = GetComponent<Animator>();
        // Keeps the inspector rate so Reset can restore it.
        startRate = shakeRate;

        // Calling this directly skips the unchanged-value check in ShakeValue. That way onChanged
        // and the display text still run at startup, even though the value is already 0.
        SetShakeValue(0);
    }

    public void Reset()
    {
        ShakeValue = 0;
        shakeRate = startRate;
    }

    public float ShakeValue
    {
        get => shakeValue;
        private set
        {
            float newValue = Mathf.Clamp01(value);

            // Clamped values that do not change are ignored, so events are not repeated while
            // shaking is pinned at 0 or 1.
            if (shakeValue == newValue)
                return;

            SetShakeValue(newValue);
            
        }
    }

    private void SetShakeValue(float value)
    {
        bool oldComplete = IsComplete;

        shakeValue = value;

        bool currentComplete = IsComplete;

        if (oldComplete && !currentComplete)
        {
            onCompleteLost?.Invoke();
        }
        else if (!oldComplete && currentComplete)
        {
            // Disabling runs OnDisable, which clears the animator flag. A later grab re-enables
            // the component, and its Reset drops the value from 1 to 0, which fires
            // onCompleteLost.
            onComplete?.Invoke();

            enabled = false;
        }

        onChanged?.Invoke(shakeValue);

        UpdateDisplayText();
    }

    private void UpdateDisplayText()
    {
        VXRLTranslation current = CurrentDisplayTranslation;

        if (current != null)
            VXRLTranslationHandler.Translate(textDisplay, current);
        else
            textDisplay.text = string.Empty;
    }

    public bool IsComplete => shakeValue == 1;

    public void OnShake(float value)
    {
        // For example, with shakeRate 1 and a steady input of 1 at 60 frames per second, each
        // frame adds about 0.0167, so reaching 1 takes about one second.
        ShakeValue += shakeRate * value * Time.deltaTime;
    }

    public VXRLTranslation CurrentDisplayTranslation
    {
        get
        {
            // The first entry whose Float is at or below the current value wins. Entries should
            // therefore run from the highest threshold down: with 0.5 then 0 and a value of 0.7,
            // the 0.5 entry is returned.
            for (int i = 0; i < displayStrings.Count; i++)
            {
                if (displayStrings[i].Float <= ShakeValue)
                    return displayStrings[i].Translation;
            };

            return null;
        }
    }
}
