/*
 * Tutorial condition that becomes met once the tutorial's AlgebraPieceSpawner raises
 * OnPieceCombined after this step activates. The flag stays set until the next OnActivate clears
 * it.
 */
using UnityEngine;

/// <summary>
/// Completes when pieces were combined.
/// </summary>
[CreateAssetMenu(menuName = "Algebra/Tutorial Conditions/Combine")]
public class CombineConditionSO : AlgebraTutorialConditionSO
{
    private AlgebraPieceSpawner pieceSpawner;
    private bool hasCombined;

    public override void OnActivate(MonoBehaviour runner)
    {
        hasCombined = false;
        var tutorial = runner as AlgebraFactoryTutorial;
        // Any other runner leaves the condition unmet for good.
        if (tutorial == null) return;
        pieceSpawner = tutorial.AlgebraPieceSpawner;
        if (!pieceSpawner) return;
        // Removing before adding keeps a single subscription when the same asset is activated
        // again without OnComplete in between.
        pieceSpawner.OnPieceCombined -= HandleCombine;
        pieceSpawner.OnPieceCombined += HandleCombine;
    }

    public override bool IsMet(MonoBehaviour runner) => hasCombined;

    public override void OnComplete(MonoBehaviour runner)
    {
        if (pieceSpawner)
        {
            pieceSpawner.OnPieceCombined -= HandleCombine;
            pieceSpawner = null;
        }
    }

    private void HandleCombine() => hasCombined = true;
}
