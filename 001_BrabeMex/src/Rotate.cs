using UnityEngine;

/// <summary>
/// Frame-rate independent; one full turn takes 36 seconds.
/// </summary>
public class Rotate : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        // Rotate the object around its local Y axis at 10 degree per second
        transform.Rotate(Vector3.up, 10 * Time.deltaTime);
    }
}
