using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace BrabeMex.MassCasualty
{
  /// <summary>
  /// Dispatches second updates from the simulation to this
  /// </summary>
  public class SimulationTimeEvents : MonoBehaviour
  {
    // Create a new Event class for easy linking
    [System.Serializable]
    public class SecondEvent
    {
      public int second; // When to call event?

      public UnityEvent action; // What will we do when time is reached?
    }

    // Time events for later reference 
    public List<SecondEvent> secondEvents = new List<SecondEvent>();

    //===========================================================================
    private void OnEnable()
    {
      // Wait for event to subscribe to 
      StartCoroutine(WaitForSimulationInstance());
    }

    private IEnumerator WaitForSimulationInstance()
    {
      // Subscription waits until a SimulationInstance has run Awake, because the static Instance
      // is null before that.
      yield return new WaitUntil(() => SimulationInstance.Instance != null);

      SimulationInstance.Instance.onSecondUpdate.AddListener(OnSecondUpdate);
    }

    private void OnDisable()
    {
      // A new iterator object is passed here, not the one that was started, so this call does not
      // stop the running wait.
      StopCoroutine(WaitForSimulationInstance());

      if (SimulationInstance.Instance != null)
        SimulationInstance.Instance.onSecondUpdate.RemoveListener(OnSecondUpdate);
    }

    private void OnSecondUpdate(int second)
    {
      foreach (SecondEvent secondEvent in secondEvents)
      {
        // Only the first entry that matches a second fires; later entries with the same second are
        // never invoked.
        if (secondEvent.second == second)
        {
          secondEvent.action?.Invoke();
          break;
        }
      }
    }
  }
}
