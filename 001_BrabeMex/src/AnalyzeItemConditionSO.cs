/*
 * Tutorial condition that becomes met once the tutorial's AlgebraItemAnalyzer raises
 * OnPieceScanned after this step activates. The flag stays set until the next OnActivate clears
 * it.
 */
using UnityEngine;

/// <summary>
/// Completes when the analyzer scans a piece.
/// </summary>
[CreateAssetMenu(menuName = "Algebra/Tutorial Conditions/Scan Object")]
public class AnalyzeItemConditionSO : AlgebraTutorialConditionSO
{
    private AlgebraItemAnalyzer pieceAnalyzer;
    private bool hasAnalyzed;

    public override void OnActivate(MonoBehaviour runner)
    {
        hasAnalyzed = false;
        var tutorial = runner as AlgebraFactoryTutorial;
        // Any other runner leaves the condition unmet for good.
        if (tutorial == null) return;
        pieceAnalyzer = tutorial.AlgebraItemAnalyzer;
        if (!pieceAnalyzer) return;
        // Removing before adding keeps a single subscription when the same asset is activated
        // again without OnComplete in between.
        pieceAnalyzer.OnPieceScanned -= HandleAnalyze;
        pieceAnalyzer.OnPieceScanned += HandleAnalyze;
    }

    public override bool IsMet(MonoBehaviour runner) => hasAnalyzed;

    public override void OnComplete(MonoBehaviour runner)
    {
        if (pieceAnalyzer)
        {
            pieceAnalyzer.OnPieceScanned -= HandleAnalyze;
            pieceAnalyzer = null;
        }
    }

    private void HandleAnalyze() => hasAnalyzed = true;
}
