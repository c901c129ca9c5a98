using UnityEngine;

/// <summary>
/// Has no behaviour; the Unity callbacks are empty.
/// </summary>
public class WeldingScalar : MonoBehaviour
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
