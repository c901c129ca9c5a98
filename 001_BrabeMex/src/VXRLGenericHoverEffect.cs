/*
 * Drives a configurable list of per-RectTransform hover effects through the enter, exit, stay and
 * finish hooks of VXRLHoverUI. Enter and exit steps interpolate size, position or scale between
 * startVector and endVector, or toggle an object once half the transition has passed, and the
 * Finished hooks then snap each effect to its final state. Stay effects (rotate, oscillate, sprite
 * animation) act only while the stay loop runs, and HoverStayCanceled stops the animator and
 * clears the rotation. Each entry is a struct copied by foreach, so every change goes through its
 * rectTransform or simpleAnimator reference.
 */
using NaughtyAttributes; 
using System.Collections.Generic;
using UnityEngine;

public class VXRLGenericHoverEffect : VXRLHoverUI
{
  /// <summary>
  /// One effect entry; property chooses which of the other fields matter, and the private flags at
  /// the end of the struct tell ShowIf which fields to show in the inspector.
  /// </summary>
  [System.Serializable]
  public struct HoverEffect
  {
    public RectTransform rectTransform;
    public Property property;

    /// <summary>
    /// AllowNesting lets ShowIf work on fields inside this serialized struct. For LocalScale, the x
    /// of each vector is also used as the z scale.
    /// </summary>
    [AllowNesting]
    [ShowIf("showVectors")]
    public Vector2 startVector;

    [AllowNesting]
    [ShowIf("showVectors")]
    public Vector2 endVector;

    [AllowNesting]
    [ShowIf("setToStayEffect")]
    public StayEffect stayEffect;

    [AllowNesting]
    [ShowIf("setToRotate")]
    [Tooltip("Rotation speed in degrees per second.")]
    public float rotationSpeed;

    [AllowNesting]
    [ShowIf("setToRotate")]
    [Tooltip("Rotation direction")]
    public bool counterClockWise;

    /// <summary>
    /// The three oscillation fields feed the sine in HoverStayStep: angle = mid + amplitude ·
    /// sin(2π · time / period), with a phase shift added to time.
    /// </summary>
    [AllowNesting]
    [ShowIf("setToOscillate")]
    [Tooltip("The midpoint of the oscillation that the amplitude will rotate relative to")]
    public float oscillationMidAngle;

    [AllowNesting]
    [ShowIf("setToOscillate")]
    [Tooltip("The maximum rotation in degrees relative to the midAngle.")]
    public float oscillateAmplitude;

    [AllowNesting]
    [ShowIf("setToOscillate")]
    [Tooltip("The time it takes to complete one full cycle (back and forth).")]
    public float oscillatePeriod;

    [AllowNesting]
    [ShowIf("setToAnimation")]
    public SimpleUISpriteAnimation simpleAnimator;

    public enum Property
    {
      SizeDelta,
      AnchoredPosition,
      StayEffect,
      EnableOnHover,
      DisableOnHover,
      LocalScale
    }

    public enum StayEffect
    {
      Rotate,
      Oscillate,
      SimpleUISpriteAnimation
    }

    /// <summary>
    /// These flags are read by name only through the ShowIf attributes above.
    /// </summary>
    private readonly bool showVectors => property == Property.SizeDelta || property == Property.AnchoredPosition || property == Property.LocalScale;
    private readonly bool setToStayEffect => property == Property.StayEffect;
    private readonly bool setToRotate => setToStayEffect && stayEffect == StayEffect.Rotate;
    private readonly bool setToOscillate => setToStayEffect && stayEffect == StayEffect.Oscillate;
    private readonly bool setToAnimation => setToStayEffect && stayEffect == StayEffect.SimpleUISpriteAnimation;
  }
  
  /// <summary>
  /// Every hook iterates this list; entries appended by AddHoverEffect are picked up on the next
  /// hook call.
  /// </summary>
  [SerializeField] private List<HoverEffect> hoverEffects;

  /// <summary>
  /// Copies x into z, e.g. (1.2, 0.8) becomes (1.2, 0.8, 1.2).
  /// </summary>
  private static Vector3 ToLocalScale(Vector2 scale)
  {
    return new Vector3(scale.x, scale.y, scale.x);
  }
    /// <summary>
    /// Called each frame of the enter transition with timeElapsed from 0 up to just below
    /// transitionDuration; timeElapsed / transitionDuration is the lerp fraction, e.g. 0.05 of 0.1
    /// is halfway. The last step stays below 1, so FinishedHoverEnter sets the exact end value.
    /// </summary>
    protected override void HoverEnterStep(float timeElapsed)
    {
      foreach (var hoverEffect in hoverEffects)
      {
        switch (hoverEffect.property)
        {
          case HoverEffect.Property.SizeDelta:
            hoverEffect.rectTransform.sizeDelta = Vector2.Lerp(hoverEffect.startVector, hoverEffect.endVector, timeElapsed / transitionDuration);
            break;
          case HoverEffect.Property.AnchoredPosition:
            hoverEffect.rectTransform.anchoredPosition = Vector2.Lerp(hoverEffect.startVector, hoverEffect.endVector, timeElapsed / transitionDuration);
            break;
          case HoverEffect.Property.LocalScale:
            hoverEffect.rectTransform.localScale = ToLocalScale(Vector2.Lerp(hoverEffect.startVector, hoverEffect.endVector, timeElapsed / transitionDuration));
            break;
          case HoverEffect.Property.EnableOnHover:
            // The object switches once past the midpoint (0.05 s with the default 0.1 s duration);
            // the activeSelf check keeps it from being set again on later frames.
            if (!hoverEffect.rectTransform.gameObject.activeSelf && timeElapsed > transitionDuration / 2)
            {
              hoverEffect.rectTransform.gameObject.SetActive(true);
            } 
            break;
          case HoverEffect.Property.DisableOnHover:
            if (hoverEffect.rectTransform.gameObject.activeSelf && timeElapsed > transitionDuration / 2)
            {
              hoverEffect.rectTransform.gameObject.SetActive(false); 
            }
            break;
          // Stay effects do nothing during transitions; HoverStayStep drives them.
          case HoverEffect.Property.StayEffect:
            break;
          default:
            Debug.LogError("Unknown Hover Effect");
            break;
        }
      }
    }

    /// <summary>
    /// Mirrors HoverEnterStep: lerps from endVector back to startVector and reverses the
    /// enable/disable switch past the midpoint.
    /// </summary>
    protected override void HoverExitStep(float timeElapsed)
    {
      foreach (var hoverEffect in hoverEffects)
      {
        switch (hoverEffect.property)
        {
          case HoverEffect.Property.SizeDelta:
            hoverEffect.rectTransform.sizeDelta = Vector2.Lerp(hoverEffect.endVector, hoverEffect.startVector, timeElapsed / transitionDuration);
            break;
          case HoverEffect.Property.AnchoredPosition:
            hoverEffect.rectTransform.anchoredPosition = Vector2.Lerp(hoverEffect.endVector, hoverEffect.startVector, timeElapsed / transitionDuration);
            break;
          case HoverEffect.Property.LocalScale:
            hoverEffect.rectTransform.localScale = ToLocalScale(Vector2.Lerp(hoverEffect.endVector, hoverEffect.startVector, timeElapsed / transitionDuration));
            break;
          case HoverEffect.Property.EnableOnHover:
            if (hoverEffect.rectTransform.gameObject.activeSelf && timeElapsed > transitionDuration / 2)
            {
              hoverEffect.rectTransform.gameObject.SetActive(false);
            }
            break;
          case HoverEffect.Property.DisableOnHover:
            if (!hoverEffect.rectTransform.gameObject.activeSelf && timeElapsed > transitionDuration / 2)
            {
              hoverEffect.rectTransform.gameObject.SetActive(true);
            }
            break;
          case HoverEffect.Property.StayEffect:
            break;
          default:
            Debug.LogError("Unknown Hover Effect");
            break;
        }
      }
    }
    
    /// <summary>
    /// Runs every frame while the stay loop is active, with timeElapsed counted from the start of
    /// that loop; entries that are not StayEffect are skipped.
    /// </summary>
    protected override void HoverStayStep(float timeElapsed)
    {
      foreach (var hoverEffect in hoverEffects)
      {
        if (hoverEffect.property != HoverEffect.Property.StayEffect)
        {
          continue;
        }

        switch (hoverEffect.stayEffect)
        {
          case HoverEffect.StayEffect.Rotate:
            // Rotation is added each frame: speed times frame time, e.g. 90 degrees per second at
            // 0.02 s adds 1.8 degrees, with the sign chosen by counterClockWise.
            var rotationAmount = hoverEffect.rotationSpeed * Time.deltaTime;
            hoverEffect.rectTransform.Rotate(0, 0, hoverEffect.counterClockWise ? rotationAmount : -rotationAmount);
            break;
          case HoverEffect.StayEffect.Oscillate:
            // Normalize midAngle between -180 and 180
            float normalizedMid = hoverEffect.oscillationMidAngle % 360;
            // For example 270 becomes -90 and -200 becomes 160; C# % keeps the sign of the left
            // operand, so negative angles need the second branch.
            if (normalizedMid > 180f) normalizedMid -= 360f;
            else if (normalizedMid < -180f) normalizedMid += 360f;

            // Calculate phase shift in seconds
            float phaseShiftSeconds = 0f;
            // The shift makes the angle start at 0 when timeElapsed is 0: asin(-mid / amplitude)
            // is the phase where mid + amplitude · sin equals 0. With mid 10, amplitude 20 and
            // period 2, asin(-0.5) = -π/6, giving a shift of -1/6 s. If |mid| exceeds amplitude no
            // such phase exists, the shift stays 0, and the rotation starts at mid.
            if (Mathf.Abs(normalizedMid / hoverEffect.oscillateAmplitude) <= 1f)
            {
              phaseShiftSeconds = Mathf.Asin(-normalizedMid / hoverEffect.oscillateAmplitude) * hoverEffect.oscillatePeriod / (2f * Mathf.PI);
            }

            // Apply oscillation with phase shift
            float angle = normalizedMid + hoverEffect.oscillateAmplitude * Mathf.Sin((timeElapsed + phaseShiftSeconds) / hoverEffect.oscillatePeriod * 2.0f * Mathf.PI);
            // The rotation is set outright each frame rather than added, e.g. mid 10, amplitude
            // 20, period 2 swings between -10 and 30 degrees every 2 s.
            hoverEffect.rectTransform.localRotation = Quaternion.Euler(0, 0, angle);
            break;
          case HoverEffect.StayEffect.SimpleUISpriteAnimation:
            // The animator is enabled on the first stay frame and stays on until HoverStayCanceled
            // disables and resets it.
            if (!hoverEffect.simpleAnimator.enabled)
            {
              hoverEffect.simpleAnimator.enabled = true;
            }

            break;
          default:
            Debug.LogError("Unknown Hover Stay Effect");
            break;
        }
      }
    }

    /// <summary>
    /// Snaps every effect to its hovered state; VXRLHoverUI also calls this directly when an enter
    /// event cuts short a running transition.
    /// </summary>
    public override void FinishedHoverEnter()
    {
      foreach (var hoverEffect in hoverEffects)
      {
        switch (hoverEffect.property)
        {
          case HoverEffect.Property.SizeDelta:
            hoverEffect.rectTransform.sizeDelta = hoverEffect.endVector;
            break;
          case HoverEffect.Property.AnchoredPosition:
            hoverEffect.rectTransform.anchoredPosition = hoverEffect.endVector;
            break;
          case HoverEffect.Property.LocalScale:
            hoverEffect.rectTransform.localScale = ToLocalScale(hoverEffect.endVector);
            break;
          case HoverEffect.Property.EnableOnHover:
            hoverEffect.rectTransform.gameObject.SetActive(true);
            break;
          case HoverEffect.Property.DisableOnHover:
            hoverEffect.rectTransform.gameObject.SetActive(false);
            break;
          case HoverEffect.Property.StayEffect:
            break;
          default:
            Debug.LogError("Unknown Hover Effect");
            break;
        }
      }
    }

    /// <summary>
    /// Snaps every effect to its resting state; VXRLHoverUI also calls this from OnEnable and
    /// OnDisable, so EnableOnHover targets start hidden and DisableOnHover targets start shown.
    /// </summary>
    public override void FinishedHoverExit()
    {
      foreach (var hoverEffect in hoverEffects)
      {
        switch (hoverEffect.property)
        {
          case HoverEffect.Property.SizeDelta:
            hoverEffect.rectTransform.sizeDelta = hoverEffect.startVector;
            break;
          case HoverEffect.Property.AnchoredPosition:
            hoverEffect.rectTransform.anchoredPosition = hoverEffect.startVector;
            break;
          case HoverEffect.Property.LocalScale:
            hoverEffect.rectTransform.localScale = ToLocalScale(hoverEffect.startVector);
            break;
          case HoverEffect.Property.EnableOnHover:
            hoverEffect.rectTransform.gameObject.SetActive(false);
            break;
          case HoverEffect.Property.DisableOnHover:
            hoverEffect.rectTransform.gameObject.SetActive(true);
            break;
          case HoverEffect.Property.StayEffect:
            break;
          default:
            Debug.LogError("Unknown Hover Effect");
            break;
        }
      }
    }
    
    /// <summary>
    /// Rotation is reset to identity for every StayEffect entry, whatever its kind, so rotate and
    /// oscillate leave no tilt once the stay loop ends.
    /// </summary>
    protected override void HoverStayCanceled()
    {
      foreach (var hoverEffect in hoverEffects)
      {
        if (hoverEffect.property == HoverEffect.Property.StayEffect)
        {
          if (hoverEffect.stayEffect == HoverEffect.StayEffect.SimpleUISpriteAnimation)
          {
            hoverEffect.simpleAnimator.enabled = false;
            hoverEffect.simpleAnimator.ResetToOriginal();
          }

          hoverEffect.rectTransform.localRotation = Quaternion.identity;
        }
      }
    }

    /// <summary>
    /// The caller supplies a fully configured entry; nothing is checked here.
    /// </summary>
    public void AddHoverEffect(HoverEffect hoverEffect)
    {
      hoverEffects.Add(hoverEffect);
    }
}
