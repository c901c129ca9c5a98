/*
 * Shows the breadboard object when a Player enters this trigger and hides it on any Player exit.
 */
using UnityEngine;

public class BreadboardChunker : MonoBehaviour
{

    [SerializeField] private GameObject breadboardObj;

    private void OnTriggerEnter(Collider other)
    {
        if(other.CompareTag("Player"))
        {
            breadboardObj.SetActive(true);
        }
    }
    private void OnTriggerExit(Collider other)
    {
        if(other.CompareTag("Player"))
        {
            breadboardObj.SetActive(false);
        }
    }
}
