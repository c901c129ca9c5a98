using Autohand;
using Obi;
using UnityEngine;

public class ExtinguisherRope : MonoBehaviour
{
    [SerializeField] private Grabbable extinguisherNozzleGrab;
    [SerializeField] private ObiRopeCursor ropeCursor;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        // Starts the hose at a fixed short length so it is not stretched or slack at load.
        ropeCursor.ChangeLength(0.2f);
    }

    void OnNozzleGrab(Hand hand, Grabbable grabbable)
    {
    }

    void OnNozzleRelease(Hand hand, Grabbable grabbable)
    {
        ropeCursor.ChangeLength(0.2f);
    }
}
