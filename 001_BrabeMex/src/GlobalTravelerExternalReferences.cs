/*
 * Shows or hides the assigned scene object, and does nothing when none is assigned.
 */
using UnityEngine;
using BrabeMex.Misc;

public class GlobalTravelerExternalReferences : MonoBehaviour
{
    public GameObject Scene;
    public void SetSceneActive(bool val)
    {
        if (Scene != null)
        {
            Scene.SetActive(val);
        }
    }
}
