using UnityEngine;

namespace CYSAVO.Drones
{
    public class ThrustArrow : MonoBehaviour
    {
        // Update is called once per frame
        void Update()
        {
            // Grows as the arrow tilts, e.g. 45 degrees gives 90 / 45 = 2, and divides by zero at
            // 90 degrees.
            float scale = 90 / (90 - Vector3.Angle(transform.up, Vector3.up));
            transform.localScale = new Vector3(1, scale, 1);
        }
    }
}
