/*
 * Turns this object to face the target transform every frame.
 */
using UnityEngine;

namespace PA_DronePack
{
    public class LookAt : MonoBehaviour
    {
        public Transform target;

        void Update()
        {
            transform.LookAt(target);
        }
    }
}
