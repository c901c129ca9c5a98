using System.Collections;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Plays a value from 0 to 1 (forward) or back to 0 (backward) along a curve over a duration,
/// reporting each frame's value. Playing again starts from where the value stands.
/// </summary>
public class ValueCurve : MonoBehaviour
{
    [SerializeField] private AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 1);
    [SerializeField] private float duration = 0.25f;
    public UnityEvent<float> onValueChange = new UnityEvent<float>();

    private float progress;
    private Coroutine playing;

    public void PlayForward() => Play(1);

    public void PlayBackward() => Play(0);

    private void Play(float target)
    {
        if (playing != null) StopCoroutine(playing);
        playing = StartCoroutine(PlayTo(target));
    }

    private IEnumerator PlayTo(float target)
    {
        while (!Mathf.Approximately(progress, target))
        {
            progress = duration > 0 ? Mathf.MoveTowards(progress, target, Time.deltaTime / duration) : target;
            onValueChange.Invoke(curve.Evaluate(progress));
            yield return null;
        }
        playing = null;
    }
}
