/*
 * Switches the Unity colliders listed in the colliders array on with Enable or off with Disable,
 * logging a message instead when the hands or colliders array is empty.
 */
using UnityEngine;

namespace Autohand
{
    public class HandColliderController : MonoBehaviour
    {
        [SerializeField] public Hand[] hands = new Hand[2];
        /// <summary>
        /// Serialized with thirty empty slots by default. The length check only catches an array
        /// sized to zero, and the loops touch every slot, so each slot must hold a collider.
        /// </summary>
        [SerializeField] public Collider[] colliders = new Collider[30];

        public void Enable()
        {
            if (hands.Length == 0)
            {
                Debug.Log("There are no hands in the array to enable grabbing");
            }
            else
            {
                for (int i = 0; i < hands.Length; i++)
                {
                }
            }

            if (colliders.Length == 0)
            {
                Debug.Log("There are no colliders in the array to enable");
            }
            else
            {
                for (int i = 0; i < colliders.Length; i++)
                {
                    colliders[i].enabled = true;
                }
            }
        }

        /// <summary>
        /// Mirror of Enable that sets every listed collider's enabled flag to false.
        /// </summary>
        public void Disable()
        {
            if (hands.Length == 0)
            {
                Debug.Log("There are no hands in the array to disable grabbing");
            }
            else
            {
                for (int i = 0; i < hands.Length; i++)
                {
                }
            }

            if (colliders.Length == 0)
            {
                Debug.Log("There are no colliders in the array to disable");
            }
            else
            {
                for (int i = 0; i < colliders.Length; i++)
                {
                    colliders[i].enabled = false;
                }
            }
        }
    }
}
