using UnityEngine;

/// <summary>
/// Empty component with no behaviour.
/// </summary>
public class Socket1 : MonoBehaviour
{
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
