/*
 * Checks whether a collider entering the trigger is tagged Player.
 */
using UnityEngine;

public class PressurePointTrigger : MonoBehaviour
{
    [SerializeField] StopBleedingQuiz stopBleedingQuiz;

    private void OnTriggerEnter(Collider other)
    {
        if(other.tag == "Player")
        {
        }
    }
}
