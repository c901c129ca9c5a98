/*
 * Detects a high five when this hand's trigger touches a collider tagged as a network hand. The
 * first contact plays a short haptic pulse and fires HighFiveEvent. When contact ends, a 0.5
 * second cooldown blocks new triggers, and CooldownEvent fires once it finishes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using BrabeMex.Misc;

public class HighFiveHandler : MonoBehaviour
{
    Autohand.Hand hand;
    private Collider highFivedHand;
    private int count;
    private bool cooldown;
    public UnityEvent HighFiveEvent;
    public UnityEvent CooldownEvent;

    void Start()
    {
        hand = GetComponent<Autohand.Hand>();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!hand || cooldown) return;
        if (other.gameObject.IsTaggedAs("network_hand"))
        {
            if (highFivedHand == null)
            {
                highFivedHand = other;
                hand.PlayHapticVibration(0.2f, 0.667f);
                HighFiveEvent.Invoke();
                count = 1;
            }
            else
            {
                if (other == highFivedHand) count++;
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (cooldown) return;
        if (other != highFivedHand) return;
        // count is the number of enters minus exits for the same collider, so several overlapping
        // contacts do not end the high five early. Only reaching zero starts the cooldown, and the
        // clamp to zero covers any extra exit events.
        count--;
        if (count == 0)
        {
            highFivedHand = null;
            cooldown = true;
            StartCoroutine(Cooldown());
        }
        if (count < 0) count = 0;
    }

    IEnumerator Cooldown()
    {
        yield return new WaitForSeconds(0.5f);
        cooldown = false;
        highFivedHand = null;
        count = 0;
        CooldownEvent.Invoke();
    }
}
