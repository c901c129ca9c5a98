using UnityEngine;

/// <summary>
/// No fields, and both callbacks are empty.
/// </summary>
public class KPIGroup : MonoBehaviour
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
