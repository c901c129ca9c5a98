/*
 * Tutorial condition that becomes met once the tutorial's AlgebraPieceSpawner raises
 * OnPieceGrabbed after this step activates. The flag stays set until the next OnActivate clears
 * it.
 */
using UnityEngine;

/// <summary>
/// Completes when a tutorial object has been grabbed.
/// </summary>
[CreateAssetMenu(menuName = "Algebra/Tutorial Conditions/Grab Object")]
public class GrabObjectConditionSO : AlgebraTutorialConditionSO
{
    private AlgebraPieceSpawner pieceSpawner;
    private bool hasGrabbed;

    public override void OnActivate(MonoBehaviour runner)
    {
        hasGrabbed = false;
        var tutorial = runner as AlgebraFactoryTutorial;
        // Any other runner leaves the condition unmet for good.
        if (tutorial == null) return;
        pieceSpawner = tutorial.AlgebraPieceSpawner;
        if (!pieceSpawner) return;
        // Removing before adding keeps a single subscription when the same asset is activated
        // again without OnComplete in between.
        pieceSpawner.OnPieceGrabbed -= HandleGrab;
        pieceSpawner.OnPieceGrabbed += HandleGrab;
    }

    public override bool IsMet(MonoBehaviour runner) => hasGrabbed;

    public override void OnComplete(MonoBehaviour runner)
    {
        if (pieceSpawner)
        {
            pieceSpawner.OnPieceGrabbed -= HandleGrab;
            pieceSpawner = null;
        }
    }

    private void HandleGrab() => hasGrabbed = true;
}
