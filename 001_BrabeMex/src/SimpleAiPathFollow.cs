using UnityEngine;

//This script will be very simple and just take in an array of points. It will move between the points for the prefab (e.g. a truck) and once it has completed its journey, it will destroy itself (if the DestroyOnComplete boolean is true).
//This is a very simple approach and whilst the plan aims to be very beginner friendly, this Ai method COULD be explored by learners in future.
public class SimpleAiPathFollow : MonoBehaviour
{

    public int leadTime;

    public float MovementTime = 1f;

    //This array of positions the Ai object will visit
    public Transform[] PathPoints;

    public Transform StartingPoint;
    private int CurrentPointIndex;

    public Transform CurrentTarget, PreviousTarget;

    public bool DestroyOnComplete = false;

    [SerializeField] private float DistanceToPointThreshold = 0.1f;

    private float time = 0;

    public bool Started = true;
    // Start is called before the first frame update
    void Start()
    {
        CurrentPointIndex = 0;
    }

    private void OnDestroy()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (!Started)
            return;
        // With DestroyOnComplete set, an empty route removes the bot before PathPoints is indexed
        // below.
        if (DestroyOnComplete && PathPoints.Length == 0)
        {
            Destroy(gameObject);
            return;
        }

        //Calculate the distance for the Ai object to traverse to "catch-up" to its target.
        float distanceToTarget = Vector3.Distance(transform.position, CurrentTarget.position);
        // Each leg gets an equal share of MovementTime, whatever its length. For example, 12 s
        // over 4 path points gives 3 s per leg.
        float totalJourneyTimeInSeconds = MovementTime / PathPoints.Length;
        //Calculate the direction the Ai obejct needs to be facing at all times
        Vector3 direction = CurrentTarget.position - PreviousTarget.position;

        time += Time.deltaTime;
        float t = time / totalJourneyTimeInSeconds; //normalize the time value between 0 and 1 for the Lerp function used below.
        t = Mathf.Clamp(t, 0f, 1f);

        if (distanceToTarget > DistanceToPointThreshold)
        {
            transform.position = Vector3.Lerp(PreviousTarget.position, CurrentTarget.position, t);
            transform.rotation = Quaternion.LookRotation(direction);
        }
        else //if we are within the DistanceToPointThreshold distance from our target, we start the logic for setting the new target, or destroying the prefab.
        {
            // Without DestroyOnComplete the bot stays parked on the last point.
            if (CurrentTarget == PathPoints[PathPoints.Length - 1] && DestroyOnComplete)
            {
                Destroy(this.gameObject);
            }

            // Advancing needs both arrival within the threshold and the leg's time fully elapsed.
            // Because t is clamped, it reaches exactly 1.
            if (CurrentPointIndex < PathPoints.Length - 1 && t == 1)
            {
                time = 0;
                CurrentPointIndex++;

                PreviousTarget = CurrentTarget;
                CurrentTarget = PathPoints[CurrentPointIndex];
            }
        }
    }
}
