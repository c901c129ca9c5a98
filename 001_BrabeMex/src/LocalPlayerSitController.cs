/*
 * Makes the local player stand up by clearing its seat, and does nothing when it has no sit
 * component or is not seated.
 */
using UnityEngine;

public class LocalPlayerSitController : MonoBehaviour
{
    public void ForceLocalPlayerStopSitting()
    {
        if (LocalPlayerManager.GetInstance.SitComponent == null)
            return;
            
        if (LocalPlayerManager.GetInstance.SitComponent.CurrentSeat == null)
            return;
        
        LocalPlayerManager.GetInstance.SitComponent.SetSitting(null);
    }
}
