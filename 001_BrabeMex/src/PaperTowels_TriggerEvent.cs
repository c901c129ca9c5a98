/*
 * Raises onTriggerHandsDry each time a collider tagged Hand enters this trigger.
 */
using System;
using UnityEngine;

public class PaperTowels_TriggerEvent : MonoBehaviour
{
    public event EventHandler onTriggerHandsDry;

    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Hand") {
            onTriggerHandsDry?.Invoke(this, EventArgs.Empty);
        }
    }
}
