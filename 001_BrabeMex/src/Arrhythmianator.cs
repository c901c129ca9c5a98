/*
 * Sets the heartbeat Animator's playback speed every frame, using a noise-varied rate when
 * arrhythmic and a fixed 1.0 otherwise.
 */
using UnityEngine;

public class Arrhythmianator : MonoBehaviour
{
    [SerializeField] private float sweepSpeed = 2f;
    [SerializeField] private Animator heartbeat;
    [SerializeField] private bool isArrhythmic;

    private float _curSpeed = 1f;
    private float _nominalFrac = 1.333f;

    public float CurrentSpeed => _curSpeed;

    private void Update()
    {
        _curSpeed = Mathf.PerlinNoise(Time.time * sweepSpeed, 0.32f) * 2;
        _curSpeed *= _nominalFrac;
        // Pulls the rate 40% toward 0.8 × 1.333. A noise value of 0.5 gives 1.333, then 1.333 +
        // 0.4 × (1.0664 − 1.333) ≈ 1.226.
        _curSpeed = Mathf.Lerp(_curSpeed, 0.8f * _nominalFrac, 0.4f);

        if (!isArrhythmic)
        {
            heartbeat.speed = 1.0f;
            return;
        }
        
        heartbeat.speed = _curSpeed;
    }
}
