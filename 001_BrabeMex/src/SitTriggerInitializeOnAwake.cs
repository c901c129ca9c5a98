/*
 * Initializes the required VXRLSitTrigger in Awake. It can also seat the local player one frame
 * after the component is enabled, and unseat the player when it is disabled.
 */
using UnityEngine;

[RequireComponent(typeof(VXRLSitTrigger))]
public class SitTriggerInitializeOnAwake : MonoBehaviour
{
    public bool sitOnEnable;
    public bool leaveSeatOnDisable;
    
    VXRLSitTrigger sitTrigger;

    void Awake()
    {
        sitTrigger = GetComponent<VXRLSitTrigger>();
        sitTrigger.Initialize();
    }

    void OnEnable()
    {
        if (!sitOnEnable) return;
        
        StartCoroutine(SitOnEnableRoutine());
    }

    void OnDisable() 
    {
        // Cancels a sit that is still waiting for its frame. The unseat only runs when the local
        // player has a sit component and a current seat.
        StopAllCoroutines();

        if (!leaveSeatOnDisable) return;
        
        // if there's no local player, then bounce
        if (LocalPlayerManager.GetInstance.SitComponent == null) return;
        
        // if the local player isn't seated, then bounce
        if (LocalPlayerManager.GetInstance.SitComponent.CurrentSeat == null) return;
        
        LocalPlayerManager.GetInstance.SitComponent.SetSitting(null);
    }
    
    System.Collections.IEnumerator SitOnEnableRoutine() 
    {
        yield return null;
        sitTrigger.StartSitting();
    }
}
