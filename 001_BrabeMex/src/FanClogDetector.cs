using System.Collections.Generic;
using UnityEngine;
using Autohand;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;



/// <summary>
/// Runs the fan debris task: the fan stays clogged until every listed debris object leaves this
/// trigger.
/// </summary>
public class FanClogDetector : MonoBehaviour
{
    [Header("Events to Trigger")]
    [SerializeField] private UnityEvent onInvoke;

    [Header("References")]
    [SerializeField] private HVACFanSpinner fanSpinner;
    [SerializeField] private List<Autohand.Grabbable> debrisObjects;

    [SerializeField] private ParticleSystem ps;

    [SerializeField] private GameObject quiz;

    [Header("Debug Info (Read-Only)")]
    [SerializeField] private int debrisRemaining;
    [SerializeField] private bool isFanClogged;

    [SerializeField] private int currentDebrisIndex; // Track which debris to enable next

    // New variables for Ammeter connection and current display
    [SerializeField] private TextMeshProUGUI AmpmeterConnected;
    [SerializeField] private TextMeshProUGUI CurrentAmperage;

    [SerializeField] private Text AmperageText;

    public bool isPlaced;

    [SerializeField] private GameObject lastStep;

    private HashSet<Autohand.Grabbable> debrisInZone = new HashSet<Autohand.Grabbable>();

    public string AmperageValue = "0.0 A"; // Default value

    
    private void Start()
    {
        // 1) DISABLE all debris Grabbables by default
        DisableDebrisGrabbables();

        // 2) Track how many debris objects are in the trigger zone
        debrisInZone.Clear();

        // Ignore collisions between debris objects and register each one in the zone
        for (int i = 0; i < debrisObjects.Count; i++)
        {
            if (debrisObjects[i] != null)
            {
                Collider debrisCollider = debrisObjects[i].GetComponent<Collider>();
                for (int j = 0; j < debrisObjects.Count; j++)
                {
                    if (i != j && debrisObjects[j] != null)
                    {
                        Collider otherDebrisCollider = debrisObjects[j].GetComponent<Collider>();
                        if (debrisCollider != null && otherDebrisCollider != null)
                        {
                            Physics.IgnoreCollision(debrisCollider, otherDebrisCollider);
                        }
                    }
                }
                debrisInZone.Add(debrisObjects[i]);
            }
        }
        debrisRemaining = debrisInZone.Count;

        // 3) Fan is clogged at start
        isFanClogged = true;
        fanSpinner.SetCloggedState(true);
    }


    private void Update()
    {
        // Update CurrentAmperage based on isPlaced and isFanClogged
        if (isPlaced && isFanClogged)
        {
            // The shown current depends only on whether the meter is placed and whether the fan is
            // clogged; an unplaced meter always shows 0.0 A.
            AmperageValue = "13.0 A";
        }
        else if (isPlaced && !isFanClogged)
        {
            AmperageValue = "10.0 A";
        }
        else if (!isPlaced)
        {
            AmperageValue = "0.0 A";
        }

        AmperageText.text = AmperageValue;
        CurrentAmperage.text = AmperageValue;
    }

    private void DisableDebrisGrabbables()
    {
        foreach (var debris in debrisObjects)
        {
            if (debris != null)
            {
                // Debris cannot be grabbed until the ammeter is placed, which calls
                // EnableDebrisGrabbables.
                debris.enabled = false;
            }
        }
    }

    /// <summary>
    /// Enables the Autohand Grabbable component on all defined debris objects.
    /// </summary>
    public void EnableDebrisGrabbables()
    {
        foreach (var debris in debrisObjects)
        {
            if (debris != null)
            {
                debris.enabled = true;
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        Autohand.Grabbable debris = other.GetComponent<Autohand.Grabbable>();
        // Only listed debris still in the set count, so an object leaving twice is counted once.
        if (debris != null && debrisInZone.Contains(debris))
        {
            // 1) Remove the debris
            debrisInZone.Remove(debris);
            debrisRemaining = debrisInZone.Count;

            // 2) Move to the next debris
            currentDebrisIndex++;
            if (currentDebrisIndex < debrisObjects.Count)
            {
                Autohand.Grabbable nextDebris = debrisObjects[currentDebrisIndex];
                if (nextDebris != null)
                {
                    Collider nextDebrisCollider = nextDebris.GetComponent<Collider>();
                    if (nextDebrisCollider != null)
                    {
                        nextDebrisCollider.enabled = true; // Re-enable the collider if it was disabled
                    }
                }
            }

            // 3) Check if the zone is empty => Fan unclogged
            if (debrisInZone.Count == 0 && isFanClogged)
            {
                isFanClogged = false;
                fanSpinner.SetCloggedState(false);
                
                // particles
                ps.Play();
                ps.gameObject.GetComponent<AudioSource>().Play();
                quiz.SetActive(true);
                InvokeAll();
            }
        }
    }

    public void SetPlacedTrue()
    {
        // Debris stays grabbable after SetPlacedFalse, because that method does not disable it
        // again.
        EnableDebrisGrabbables(); // Enable debris grabbables when ammeter is placed
        isPlaced = true;
        AmpmeterConnected.text = "YES";
    }

    public void SetPlacedFalse()
    {
        isPlaced = false;
        AmpmeterConnected.text = "NO";
    }

    public void InvokeAll()
    {
        onInvoke?.Invoke();
    }
}
