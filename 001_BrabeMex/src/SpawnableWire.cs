using Autohand.Demo;
using UnityEngine;

/// <summary>
/// Holds no behaviour; it only marks a spawnable wire object.
/// </summary>
public class SpawnableWire : MonoBehaviour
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
