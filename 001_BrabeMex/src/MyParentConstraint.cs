using UnityEngine;

/// <summary>
/// Empty behaviour with no logic yet; adding the component changes nothing.
/// </summary>
public class MyParentConstraint : MonoBehaviour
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
