using UnityEngine;

/// <summary>
/// Empty behaviour with no logic yet.
/// </summary>
public class NotchOutput : MonoBehaviour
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
