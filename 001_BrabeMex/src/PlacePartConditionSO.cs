/*
 * Tutorial condition that makes sure the tutorial robot exists, then listens for its
 * RobotPlacepointManager's OnSolved. When the step ends, it finishes the robot through
 * CompleteTutorialRobot.
 */
using UnityEngine;

/// <summary>
/// Completes when a tutorial robot part is placed.
/// </summary>
[CreateAssetMenuAttribute(menuName = "Algebra/Tutorial Conditions/Place Part")]
public class PlacePartConditionSO : AlgebraTutorialConditionSO
{
    private RobotPlacepointManager placePointManager;
    private AlgebraFactoryTutorial tutorial;
    private bool hasPlaced;

    public override void OnActivate(MonoBehaviour runner)
    {
        hasPlaced = false;
        tutorial = runner as AlgebraFactoryTutorial;
        if (tutorial == null) return;
        // This must run first, because SpawnedRobotPlacepointManager is read right after it.
        tutorial.SpawnOrEnableTutorialRobot();
        placePointManager = tutorial.SpawnedRobotPlacepointManager;
        if (!placePointManager) return;
        placePointManager.OnSolved -= HandlePlace;
        placePointManager.OnSolved += HandlePlace;
        // Called after subscribing, so an OnSolved raised during this call still reaches
        // HandlePlace.
        placePointManager.TutorialBindPlaceCheckSolve();
    }

    public override bool IsMet(MonoBehaviour runner) => hasPlaced;

    public override void OnComplete(MonoBehaviour runner)
    {
        if (placePointManager)
        {
            placePointManager.OnSolved -= HandlePlace;
            placePointManager = null;
        }
        // Runs whenever the runner was a tutorial, even if no manager was found.
        if (tutorial)
        {
            tutorial.CompleteTutorialRobot();
        }
    }

    private void HandlePlace() => hasPlaced = true;
}
