/*
 * Tutorial condition that becomes met once the tutorial's IncinerateButton raises pressedEvent
 * after this step activates. The flag stays set until the next OnActivate clears it.
 */
using UnityEngine;

/// <summary>
/// Completes when the incinerate button is pressed.
/// </summary>
[CreateAssetMenu(menuName = "Algebra/Tutorial Conditions/Incinerate")]
public class IncinerateConditionSO : AlgebraTutorialConditionSO
{
    private PushablePhysicalButton incinerateButton;
    private AlgebraFactoryTutorial tutorial;
    private bool hasIncinerated;

    public override void OnActivate(MonoBehaviour runner)
    {
        hasIncinerated = false;
        tutorial = runner as AlgebraFactoryTutorial;
        // Any other runner leaves the condition unmet for good.
        if (tutorial == null) return;
        incinerateButton = tutorial.IncinerateButton;
        if (!incinerateButton) return;
        // Removing before adding keeps one listener when the same asset is activated again without
        // OnComplete in between.
        incinerateButton.pressedEvent.RemoveListener(HandleIncinerate);
        incinerateButton.pressedEvent.AddListener(HandleIncinerate);
    }

    public override bool IsMet(MonoBehaviour runner) => hasIncinerated;

    public override void OnComplete(MonoBehaviour runner)
    {
        if (incinerateButton)
        {
            incinerateButton.pressedEvent.RemoveListener(HandleIncinerate);
            // Clearing the reference makes a second OnComplete do nothing.
            incinerateButton = null;
        }
    }

    private void HandleIncinerate() => hasIncinerated = true;
}
