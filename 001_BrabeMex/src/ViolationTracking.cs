using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds no state or behaviour; found counts and the timer are kept by ViolationTrackingManager.
/// </summary>
public class ViolationTracking : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
