using UnityEngine;

/// <summary>
/// Holds one shipment capacity value and does nothing else.
/// </summary>
public class SLCarrierLaneTest : MonoBehaviour
{
    public float shipmentCapacity;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
