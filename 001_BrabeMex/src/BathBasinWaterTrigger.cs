/*
 * Reacts when a collider named "Running Water" enters by showing the water object, marking the
 * bath as filled and raising onTriggerBathFull for listeners.
 */
using System;
using UnityEngine;

public class BathBasinWaterTrigger : MonoBehaviour
{
    [SerializeField]
    GameObject water;

    bool bathFilled;

    //On trigger meets criteria start event trigger
    public event EventHandler onTriggerBathFull;


    private void OnTriggerEnter(Collider other)
    {
        if (other.name == "Running Water")
        {
            water.gameObject.SetActive(true);
            bathFilled = true;
            onTriggerBathFull?.Invoke(this, EventArgs.Empty);
        }

    }

    /// <summary>
    /// Stays false until the first matching entry, and nothing here sets it back.
    /// </summary>
    public bool GetBathBool()
    {
        return bathFilled;
    }
}
