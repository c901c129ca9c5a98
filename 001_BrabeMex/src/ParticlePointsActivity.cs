/*
 * Forwards point awards to the points manager together with the transform where the points UI
 * should appear.
 */
using UnityEngine;

public class ParticlePointsActivity : MonoBehaviour
{
    [SerializeField]
    private ParticlePointsManager pointsManager;
    [SerializeField]
    private Transform pointsUITransform;

    public void AddPoints(int points)
    {
        pointsManager.AddPoints(points, pointsUITransform);
    }
}
