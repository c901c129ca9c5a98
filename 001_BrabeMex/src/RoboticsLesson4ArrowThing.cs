/*
 * Toggles guidance arrows around a Grabbable on the same object. Grabbing shows the local arrow
 * and hides the global one, and a normal or forced release hides the local arrow again.
 */
using UnityEngine;
using Autohand;

public class RoboticsLesson4ArrowThing : MonoBehaviour
{

    Grabbable grabbable;

    public GameObject arrow;
    public GameObject globalArrow;

    public GameObject startingArrow;

    public WireSupply wireSupply;

    private void OnEnable()
    {
        // Caches the Grabbable once; without one, no listeners are added.
        if(grabbable == null)
            if(!TryGetComponent<Grabbable>(out grabbable))
                return;
        
        grabbable.onGrab.AddListener((g,h) => arrow.SetActive(true));
        grabbable.onGrab.AddListener((g,h) => globalArrow.SetActive(false));
        grabbable.onRelease.AddListener((g,h) => arrow.SetActive(false));
        // The global arrow comes back only while the wire supply has fewer than 24 black-list
        // connections and the starting arrow is hidden; at 24 it stays off.
        grabbable.onRelease.AddListener((g,h) => globalArrow.SetActive(wireSupply.NumBlackListConnections < 24 && !startingArrow.activeSelf));
        // Forced releases come through this C# event, so the same release handling is attached
        // here too.
        grabbable.OnForceReleaseEvent += (g,h) => arrow.SetActive(false);
        grabbable.OnForceReleaseEvent += (g,h) => globalArrow.SetActive(wireSupply.NumBlackListConnections < 24 && !startingArrow.activeSelf);
    }

    private void OnDisable()
    {
        if(grabbable == null)
            if(!TryGetComponent<Grabbable>(out grabbable))
                return;
        grabbable.onGrab.RemoveListener((g,h) => arrow.SetActive(true));
        grabbable.onGrab.RemoveListener((g,h) => globalArrow.SetActive(false));
        grabbable.onRelease.RemoveListener((g,h) => arrow.SetActive(false));
        grabbable.onRelease.RemoveListener((g,h) => globalArrow.SetActive(wireSupply.NumBlackListConnections < 24 && !startingArrow.activeSelf));
        grabbable.OnForceReleaseEvent -= (g,h) => arrow.SetActive(false);
        grabbable.OnForceReleaseEvent -= (g,h) => globalArrow.SetActive(wireSupply.NumBlackListConnections < 24 && !startingArrow.activeSelf);
    }
}
