/*
 * Sends an OriginObject-tagged collider entering this trigger back to its recorded start position.
 */
using UnityEngine;

public class RespawnOriginObject : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "OriginObject")
        {
            other.GetComponent<OriginObject>().RespawnObject();
        }
    }
}
