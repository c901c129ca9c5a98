/*
 * Polls the tutorial's PieceSpawnLever each frame and reports met when its value exceeds
 * threshold. After each true result, it refuses further true results for cooldownSeconds.
 */
using UnityEngine;

/// <summary>
/// Completes when the lever value exceeds a threshold (with optional cooldown).
/// </summary>
[CreateAssetMenu(menuName = "Algebra/Tutorial Conditions/Lever Past Threshold")]
public class LeverPastThresholdConditionSO : AlgebraTutorialConditionSO
{
    [SerializeField, Range(-1f, 1f)] private float threshold = 0.5f;
    [SerializeField] private float cooldownSeconds = 0.25f;

    private float nextAllowedTime;

    public override void OnActivate(MonoBehaviour runner)
    {
        // Zero means the first check after activation is never held back by the cooldown.
        nextAllowedTime = 0f;
    }

    public override bool IsMet(MonoBehaviour runner)
    {
        var tutorial = runner as AlgebraFactoryTutorial;
        if (tutorial == null) return false;
        var lever = tutorial.PieceSpawnLever;
        if (!lever) return false;
        if (Time.time < nextAllowedTime) return false;
        if (lever.GetValue() > threshold)
        {
            // Example: the lever reads 0.7, over the 0.5 threshold, at time 3.0. This returns true
            // and blocks until 3.25.
            nextAllowedTime = Time.time + cooldownSeconds;
            return true;
        }
        return false;
    }
}
