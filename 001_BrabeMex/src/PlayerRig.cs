/*
 * Runs a screen fade by changing the alpha of a SpriteRenderer under the main camera, and tracks
 * what blocks player capabilities. Each public fade method stops the coroutine it last started
 * before starting another. Each fade loop starts its clock from the current alpha, so fading a
 * partly faded screen takes only the remaining share. PlayerCapabilities groups three
 * capabilities, each available only while no blocker object is registered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerRig : MonoBehaviour
{
    public Transform rig;
    public Transform player;

    public SpriteRenderer fade;
    private Coroutine fadeRoutine;
  
    public void Awake()
    {
        rig = transform;
        player = Camera.main.transform.parent;

        fade = Camera.main.gameObject.GetComponentInChildren<SpriteRenderer>();
        // The screen starts fully opaque and then fades in over one second.
        fade.color = new Color(fade.color.r, fade.color.g, fade.color.b, 1);
        FadeIn(null, 1f);
    }

    #region Fading
    public void FadeTransition(System.Action action, float duration)
    {
        if(fadeRoutine != null)
            StopCoroutine(fadeRoutine);

        // Splits the time evenly into fade out, hold and fade in, so 3 seconds gives 1 second
        // each.
        float subDuration = duration / 3f;

        fadeRoutine = StartCoroutine(Fade_Routine(action, subDuration, subDuration));
    }
    public void FadeTransition(System.Action action, float transitionDuration, float duration)
    {
        if (fadeRoutine != null)
            StopCoroutine(fadeRoutine);

        fadeRoutine = StartCoroutine(Fade_Routine(action, transitionDuration, duration));
    }
    public void FadeOut(System.Action action, float duration)
    {
        if (fadeRoutine != null)
            StopCoroutine(fadeRoutine);

        fadeRoutine = StartCoroutine(Fade_Out(action, duration));
    }
    public void FadeIn(System.Action action, float duration)
    {
        if (fadeRoutine != null)
            StopCoroutine(fadeRoutine);

        fadeRoutine = StartCoroutine(Fade_In(action, duration));
    }


    private IEnumerator Fade_Routine(Action action, float transitionDuration, float duration)
    {
        yield return StartCoroutine(Fade_Out(transitionDuration));

        action?.Invoke();

        yield return new WaitForSeconds(duration);

        yield return StartCoroutine(Fade_In(transitionDuration));
    }

    private IEnumerator Fade_Out(float duration)
    {
        Color fromColor = fade.color;
        Color toColor = new Color(fade.color.r, fade.color.g, fade.color.b, 1);

        // The clock starts at alpha times duration, so alpha 0.5 over 2 seconds leaves 1 second.
        // An opaque screen or a zero duration skips the loop and sets the final colour.
        for (float t = fromColor.a * duration; t < duration; t += Time.deltaTime)
        {
            float normalizedTime = Mathf.Clamp(t / duration, 0, 1);
            fade.color = Color.Lerp(fromColor, toColor, normalizedTime);
            yield return null;
        }

        fade.color = toColor;
        // One extra frame passes after full opacity before the caller's action runs.
        yield return null;
    }
    private IEnumerator Fade_Out(Action action, float duration)
    {
        yield return StartCoroutine(Fade_Out(duration));

        action?.Invoke();
    }

    private IEnumerator Fade_In(float duration)
    {
        Color fromColor = fade.color;
        Color toColor = new Color(fade.color.r, fade.color.g, fade.color.b, 0);

        // Mirrors Fade_Out: the clock starts at one minus alpha, so an already clear screen
        // finishes at once.
        for (float t = (1 - fromColor.a) * duration; t < duration; t += Time.deltaTime)
        {
            float normalizedTime = Mathf.Clamp(t / duration, 0, 1);
            fade.color = Color.Lerp(fromColor, toColor, normalizedTime);
            yield return null;
        }

        fade.color = toColor;
    }

    private IEnumerator Fade_In(Action action, float duration)
    {
        yield return StartCoroutine(Fade_In(duration));

        action?.Invoke();
    }
    #endregion
}

#region Capabilities
public class PlayerCapabilities
{
    public Capability Teleport = new();
    public Capability ColliderSelect = new();
    public Capability UISelect = new();
    public class Capability
    {
        private List<UnityEngine.Object> blockers = new List<UnityEngine.Object>();

        public void RegisterBlocker(UnityEngine.Object blocker)
        {
            // Registering the same object twice keeps one entry, so a single unregister frees it.
            if(!blockers.Contains(blocker))
                blockers.Add(blocker);
        }
        public void UnregisterBlocker(UnityEngine.Object blocker)
        {
            // Unregistering an object that was never registered does nothing.
            int index = blockers.IndexOf(blocker);
            if (index != -1)
                blockers.RemoveAt(index);
        }
        public bool Available => blockers.Count == 0;
    }
}
#endregion
