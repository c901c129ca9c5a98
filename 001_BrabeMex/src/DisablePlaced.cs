/*
 * Deactivates the whole GameObject of the Rigidbody passed to Perform.
 */
using Autohand;
using UnityEngine;

public class DisablePlaced : MonoBehaviour
{
    public void Perform(Rigidbody rb)
    {
        rb.gameObject.SetActive(false);
    }
}
