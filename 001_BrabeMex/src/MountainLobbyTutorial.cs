/*
 * Moves the tutorial singleton, if present, to this object's transform, then hides this object.
 */
using UnityEngine;

public class MountainLobbyTutorial :  MonoBehaviour
{
    void Start()
    {
        if (BrabeMexTutorial.Instance)
        {
            BrabeMexTutorial.Instance.UpdateLocation(transform);
        }
        gameObject.SetActive(false);    
    }
}
