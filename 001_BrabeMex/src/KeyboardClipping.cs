/*
 * Hides this object as soon as any collider not tagged Hand enters its trigger.
 */
using UnityEngine;

public class KeyboardClipping : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other.tag != "Hand")
        {
            this.gameObject.SetActive(false);
        }
    }
}
