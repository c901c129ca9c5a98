using UnityEngine;

/// <summary>
/// Empty behaviour with no logic yet.
/// </summary>
public class OrientationTE : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        
    }
}
