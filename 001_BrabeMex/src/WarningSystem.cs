/*
 * Shows each Warning through one WarningMessage, created on its first throw and reactivated later.
 * Each frame it rechecks the warnings not thrown since the list was last rebuilt. An active one
 * that has passed its minimum time is hidden, and then its condition is evaluated again, which may
 * throw it again. Every throw sets changed, and the next Update rebuilds the list from all known
 * warnings.
 */
using System.Collections.Generic;
using UnityEngine;

using System.Linq;

public class WarningSystem : MonoBehaviour
{
    [SerializeField] WarningMessage     warningMessageTemplate;
    Dictionary<Warning, WarningMessage> warnings = new Dictionary<Warning, WarningMessage>();
    List<Warning>                   unchangedWarnings = new List<Warning>();
    bool changed = true;

    public void ProcessWarning(Warning warning)
    {
        if (warning.shouldThrow())
        {
            Throw(warning);
        }
    }

    public void Throw(Warning warning)
    {
        WarningMessage message;
        if (warnings.TryGetValue(warning, out message))
        {
            // Removing the warning keeps it from being rechecked until the list is rebuilt.
            unchangedWarnings.Remove(warning);
            if (!message.Active)
            {
                message.Active = true;
            }
        }
        else 
        {
            message = Instantiate(warningMessageTemplate.gameObject, transform).GetComponent<WarningMessage>();
            message.Warning = warning;
            warnings.Add(warning, message);
        }
        changed = true;
    }

    void Update()
    {
        // Loops backwards because UpdateUnchangedWarning can throw a warning again, which removes
        // it from this list.
        for(int i = unchangedWarnings.Count - 1; i >= 0; i--)
        {
            Warning warning = unchangedWarnings[i];
            UpdateUnchangedWarning(warning);
        }
        if (changed)
        {
            changed = false;
            unchangedWarnings = warnings.Keys.ToList();
        }
    }

    public void UpdateUnchangedWarning(Warning warning)
    {
        WarningMessage message = warnings[warning];
        if (message.Active)
        {

Debug.Log("Warning Active and Unchanged && CanDisable: " + message.CanDisable());
            if (message.CanDisable())
            {
Debug.Log("Set Message Inactive", message);
                message.Active = false;
            }
        }
        ProcessWarning(warning);
    }
}
