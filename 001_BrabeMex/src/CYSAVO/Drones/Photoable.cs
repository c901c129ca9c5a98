using UnityEngine;

namespace CYSAVO.Drones
{
    /// <summary>
    /// Holds no data or behaviour of its own.
    /// </summary>
    public class Photoable : MonoBehaviour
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
}
