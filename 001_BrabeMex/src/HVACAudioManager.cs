/*
 * Keeps one persistent ambient-audio manager that crossfades between a roof loop and a basement
 * loop. Awake enforces a single Instance that survives scene loads, and Start plays both sources
 * with only the roof audible. TriggerCrossfade raises a static event, which each enabled manager
 * handles by fading the active source out and the other in.
 */
using UnityEngine;
using System;
using System.Collections;

public class HVACAudioManager : MonoBehaviour
{
    public AudioSource audio_source_basement;
    public AudioSource audio_source_roof;
    public static HVACAudioManager Instance { get; private set; }

    public static event Action OnCrossfade;

    private void Awake()
    {
        // A second copy destroys its own GameObject, so Instance keeps pointing at the first.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void Start()
    {
        audio_source_roof.Play();
        audio_source_roof.volume = 1f;

        audio_source_basement.Play();
        audio_source_basement.volume = 0f;
    }

    private bool is_source_roof_active = true;
    public float fade_duration = 2f;

    public void Crossfade()
    {
        Debug.Log("Crossfade");
        if (is_source_roof_active)
        {
            StartCoroutine(FadeAudio(audio_source_roof, audio_source_basement));
        }
        else
        {
            StartCoroutine(FadeAudio(audio_source_basement, audio_source_roof));
        }

        // The flag flips as soon as the fade starts, so the next call fades the other way.
        is_source_roof_active = !is_source_roof_active;


        Debug.Log(is_source_roof_active);
    }

    /// <summary>
    /// Volumes run from fixed values of 1 and 0, not from the current ones. With fade_duration 2,
    /// at 0.5 s from is at 0.75 and to is at 0.25. Lerp clamps t, so the last frame ends at exactly
    /// 0 and 1.
    /// </summary>
    private IEnumerator FadeAudio(AudioSource from, AudioSource to)
    {
        float timer = 0f;
        while (timer < fade_duration)
        {
            timer += Time.deltaTime;
            float t = timer / fade_duration;
            from.volume = Mathf.Lerp(1f, 0f, t);
            to.volume = Mathf.Lerp(0f, 1f, t);
            yield return null;
        }
    }

    private void OnEnable()
    {
        OnCrossfade += Crossfade;
    }

    private void OnDisable()
    {
        OnCrossfade -= Crossfade;
    }

    public void TriggerCrossfade()
    {
        Debug.Log("TriggerCrossfade");
        OnCrossfade?.Invoke();
    }
}
