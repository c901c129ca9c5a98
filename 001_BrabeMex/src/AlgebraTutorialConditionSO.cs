using UnityEngine;

/// <summary>
/// Base for a condition asset: logic separated from playback.
/// </summary>
public abstract class AlgebraTutorialConditionSO : ScriptableObject
{
    /// <summary>
    /// Called when the step starts; reset state and subscribe.
    /// </summary>
    public virtual void OnActivate(MonoBehaviour runner) { }

    /// <summary>
    /// Called every frame; return true when this condition is met.
    /// </summary>
    public virtual bool IsMet(MonoBehaviour runner) => false;

    /// <summary>
    /// Called when the step ends; unsubscribe/cleanup.
    /// </summary>
    public virtual void OnComplete(MonoBehaviour runner) { }
}
