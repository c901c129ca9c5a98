/*
 * Flips the GameObject's own active flag according to activeInHierarchy.
 */
using UnityEngine;
public class EventToggle : MonoBehaviour
{
    public void DoToggle()
    {
        gameObject.SetActive(!gameObject.activeInHierarchy);
    }
}
