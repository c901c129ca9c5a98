using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Empty lifecycle methods; this component adds no behaviour.
/// </summary>
public class VXRLMenuHomeScreen : MonoBehaviour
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
