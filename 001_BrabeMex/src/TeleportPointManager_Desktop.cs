/*
 * Switches the teleport marker between its valid and invalid objects, showing only one of the two.
 */
using UnityEngine;

public class TeleportPointManager_Desktop : MonoBehaviour
{
    public GameObject validPoint;
    public GameObject invalidPoint;

    public void SetValidPoint()
    {
        validPoint.SetActive(true);
        invalidPoint.SetActive(false);
    }

    public void SetInvalidPoint()
    {
        validPoint.SetActive(false);
        invalidPoint.SetActive(true);
    }
}
