/*
 * Slides a toolbar between a hidden and a visible local position whenever the Button on this
 * GameObject is clicked. Start places the toolbar at the hidden position, so the first click shows
 * it. Each click flips the flag and tweens with LeanTween toward the matching position.
 */
using UnityEngine;
using UnityEngine.UI;

/**
 * Handles opening and closing of the <c>FertilizationToolbar</c>.
 */
public class FertilizationToolbarHandler : MonoBehaviour
{
    [SerializeField]
    private float animationDuration = 0.3f;
    [SerializeField]
    private RectTransform toolbar;
    [SerializeField]
    private Vector3 toolbarHiddenLocalPosition;
    [SerializeField]
    private Vector3 toolbarVisibleLocalPosition;


    private Button button;
    private bool isToolbarVisible;


    private void Start()
    {
        button = GetComponent<Button>();
        toolbar.localPosition = toolbarHiddenLocalPosition;
        button.onClick.AddListener(ToggleToolbar);
    }

    private void ToggleToolbar()
    {
        isToolbarVisible = !isToolbarVisible;

        if (isToolbarVisible)
            ShowToolbar();
        else
            HideToolbar();
    }

    private void ShowToolbar()
    {
        // Cancelling first stops a half-finished tween from fighting this one, so a quick second
        // click reverses from wherever the toolbar is.
        LeanTween.cancel(toolbar.gameObject);
        LeanTween.moveLocal(toolbar.gameObject, toolbarVisibleLocalPosition, animationDuration)
                 .setEase(LeanTweenType.easeOutQuad);
    }

    private void HideToolbar()
    {
        LeanTween.cancel(toolbar.gameObject);
        LeanTween.moveLocal(toolbar.gameObject, toolbarHiddenLocalPosition, animationDuration)
                 .setEase(LeanTweenType.easeInQuad);
    }

}
