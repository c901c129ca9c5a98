/*
 * Keeps a ScrollRect and an optional visibility manager enabled only while a given Canvas is
 * enabled, by checking the canvas every frame for a change.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollRectCanvasLink : MonoBehaviour
{
    [Header("Required")]
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private Canvas canvas;
    
    [Header("Optional")]
    [SerializeField] private ScrollVisibilityManager visibilityManager;

    /// <summary>
    /// Last seen canvas state, so the components are toggled only when the canvas actually flips,
    /// not every frame.
    /// </summary>
    private bool wasCanvasEnabled;

    void Start()
    {
        if (canvas != null)
        {
            wasCanvasEnabled = canvas.enabled;
            // Applies the initial state once at start, since Update reacts only to later changes.
            UpdateScrollRectState();
        }
        else
        {
            Debug.LogWarning("Canvas reference is not assigned.");
        }
    }

    void Update()
    {
        if (canvas != null && canvas.enabled != wasCanvasEnabled)
        {
            wasCanvasEnabled = canvas.enabled;
            UpdateScrollRectState();
        }
    }

    private void UpdateScrollRectState()
    {
        if (scrollRect != null)
        {
            scrollRect.enabled = canvas.enabled;
        }

        if (visibilityManager != null)
        {
            visibilityManager.enabled = canvas.enabled;
        }
    }
}
