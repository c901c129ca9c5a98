/*
 * After ReturnGrabbable, waits 0.3 s and then places this object back at the quiz's last spawn
 * point, but only while the test place point is empty.
 */
using Autohand;
using UnityEngine;

public class ReturnToSpawnPoint : MonoBehaviour
{
    public HealthScienceAssetQuiz quiz;
    public PlacePoint testPlacePoint;

    private float timerCountDown = 0.3f;
    private bool dropped;

    private void Update()
    {
        if (dropped)
        {
            timerCountDown -= Time.deltaTime;
            if (timerCountDown < 0)
            {
                var grab = GetComponent<Autohand.Grabbable>();
                // Skips the return if no spawn point was grabbed yet or if the device is on the
                // test point awaiting its check.
                if (quiz.lastPlacePoint != null && testPlacePoint.GetPlacedObject() == null)
                {
                    quiz.lastPlacePoint.Place(grab);   // Return to original spawn location
                }
                timerCountDown = 0;
                dropped = false;
            }
        }
    }

    public void ReturnGrabbable()
    {
        dropped = true;
        // Restarts the delay, so a repeated drop counts 0.3 s from the latest call.
        timerCountDown = 0.3f;
    }
}
