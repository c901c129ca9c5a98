/*
 * Tutorial condition that becomes met once the tutorial's RightArrowButton is clicked after this
 * step activates. The flag stays set until the next OnActivate clears it.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Completes when the right-arrow button was clicked.
/// </summary>
[CreateAssetMenu(menuName = "Algebra/Tutorial Conditions/Click Right Arrow")]
public class ClickArrowConditionSO : AlgebraTutorialConditionSO
{
    private bool clicked;
    private Button boundButton;

    public override void OnActivate(MonoBehaviour runner)
    {
        clicked = false;
        var tutorial = runner as AlgebraFactoryTutorial;
        // Any other runner leaves the condition unmet for good.
        if (tutorial == null) return;
        boundButton = tutorial.RightArrowButton;
        if (!boundButton) return;
        // Removing before adding keeps one listener when the same asset is activated again without
        // OnComplete in between.
        boundButton.onClick.RemoveListener(HandleClick);
        boundButton.onClick.AddListener(HandleClick);
    }

    public override bool IsMet(MonoBehaviour runner) => clicked;

    public override void OnComplete(MonoBehaviour runner)
    {
        if (boundButton)
        {
            boundButton.onClick.RemoveListener(HandleClick);
            boundButton = null;
        }
    }

    private void HandleClick() => clicked = true;
}
