using UnityEngine;

/// <summary>
/// Optional scene helper: removes the old standalone VXRLTranslationUtility prefab instance.
/// </summary>
public class VXRLTranslationUtility : MonoBehaviour
{
    /// <summary>
    /// Removes this object as soon as it loads, so placing the component has no lasting effect.
    /// </summary>
    private void Awake() => Destroy(gameObject);
}
