using UnityEngine;

/// <summary>
/// Sets the rigidbody's gravity from the inspector flag at start, overriding the value in the
/// Rigidbody settings.
/// </summary>
public class GravityOverride : MonoBehaviour
{

    [SerializeField] bool gravOn;

    Rigidbody rb;

    // Start is called before the first frame update
    void Start()
    {
        rb = GetComponent<Rigidbody>();

        if(gravOn)
        {
            rb.useGravity = true;
        }
        else
        {
            rb.useGravity = false;
        }
    }
}
