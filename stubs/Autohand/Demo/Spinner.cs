// Stands in for Autohand's demo Spinner (Autohand.Demo): nothing is drawn here; it keeps the rotation speed it is given.
using UnityEngine;

namespace Autohand.Demo
{
    public class Spinner : MonoBehaviour
    {
        public Vector3 rotationSpeed;
    }
}
