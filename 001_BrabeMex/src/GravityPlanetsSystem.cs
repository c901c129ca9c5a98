using UnityEngine;

/// <summary>
/// Both methods are empty; the component has no behaviour.
/// </summary>
public class GravityPlanetsSystem : MonoBehaviour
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
