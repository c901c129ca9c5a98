using UnityEngine;
using UnityEngine.Events;

public class ForcepsGrabbedThisChecker : MonoBehaviour
{
    [SerializeField] // drag and drop forceps you want to check if they grabbed this object in
    private ForcepsGrab fGrab;
    
    public UnityEvent OnThisGrabbed;
    public UnityEvent OnThisReleased;


    private void OnEnable()
    {
        fGrab.OnGrabbed.AddListener(RunThisGrabbedEvents);// if its grabbed do function run this grabbed events
        fGrab.OnReleased.AddListener(RunThisReleasedEvents);//if released run this function

    }

    void RunThisGrabbedEvents()
    {
        // Matches by name, so any object sharing this name also triggers OnThisGrabbed.
        if (fGrab.GetGrabbedObject().name == this.gameObject.name) // if the grabbed object
        {
            OnThisGrabbed.Invoke();
        }
    }

    public void RunThisReleasedEvents()
    {
        // Fires on every release by these forceps, whichever object they held.
        OnThisReleased.Invoke();
    }

}
