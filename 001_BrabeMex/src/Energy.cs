/*
 * Moves a spawned energy particle along its own waypoints and destroys it at the end. Separately,
 * 0.9 seconds after StartEnergy, it marks each listed MuscleEnergy as started so the muscles begin
 * showing their colour.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Energy : MonoBehaviour
{
    [SerializeField] private List<MuscleEnergy> biceps;
    [SerializeField] private List<Transform> path;
    [SerializeField] private GameObject nutrient;
    [SerializeField] private float speed;
    private int currentPathIndex = 0;


    private IEnumerator FollowPath()
    {
        while (currentPathIndex < path.Count)
        {
            Vector3 targetPosition = path[currentPathIndex].position;

            // Exact equality ends this loop because MoveTowards returns the target itself once the
            // remaining distance fits within one step.
            while (transform.position != targetPosition)
            {
                transform.position = Vector3.MoveTowards(transform.position, targetPosition, speed * Time.deltaTime);
                yield return null;
            }

            currentPathIndex++;
        }

        Destroy(this.gameObject);
    }

    public void StartEnergy()
    {
        GetComponent<ParticleSystem>().Play();
        StartCoroutine(FollowPath());
        activateBiceps();
    }

    IEnumerator Biceps()
    {
        yield return new WaitForSeconds(0.9f);

        foreach (MuscleEnergy bicep in biceps)
        {
            bicep.energyStarted = true;
        }
    }

    private void activateBiceps()
    {
        StartCoroutine(Biceps());
    }
}
