/*
 * Routes translated text to a TMPBaker: while enabled, each top-level translation node carries the
 * baker's SetText as its completion action, and disabling clears it.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BrabeMex.Utils;

public class VXRLTranslateOnEventWithTMPBaker : VXRLTranslateOnEvent
{
    [SerializeField] private TMPBaker baker;
    protected override void OnEnable()
    {
        // Bound before base.OnEnable, which may call Translate, so the action is in place first.
        BindBakeAction();
        base.OnEnable();
    }

    private void OnDisable()
    {
        BindBakeAction((Action<string>) null);
    }
    
    
    private void BindBakeAction()
    {
        if (baker == null)
            return;

        BindBakeAction(baker.SetText);
    }

    /// <summary>
    /// Replaces any existing action on each top-level node; nested nodes are untouched.
    /// </summary>
    private void BindBakeAction(Action<string> action)
    {
        if (tmpTranslations != null)
        {
            foreach (var item in tmpTranslations)
                item.translation?.WithAction(action);
        }

        if (textTranslations != null)
        {
            foreach (var item in textTranslations)
                item.translation?.WithAction(action);
        }
    }
}
