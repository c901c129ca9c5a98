using UnityEngine;

public class StitchManager : MonoBehaviour
{
    [SerializeField]
    GrabStitch grabStitch;

    // Start is called before the first frame update
    void Start()
    {
        // Turns on the grab colliders once, when the scene starts.
        grabStitch.ActivateColliders();
    }
}
