/*
 * Shows a lesson portal when active and otherwise one of two notices, chosen by mode: the
 * full-version notice in demo mode, the coming-soon notice in full mode.
 */
using UnityEngine;

public class AgriculturePortal : MonoBehaviour
{
    public GameObject portalBehavior;
    public GameObject comingSoon;
    public GameObject availableInFull;

    public void ToggleForDemo(bool val)
    {
        portalBehavior.SetActive(val);
        availableInFull.SetActive(!val);
        comingSoon.SetActive(false);
    }
    
    public void ToggleForFullVersion(bool val)
    {
        portalBehavior.SetActive(val);
        comingSoon.SetActive(!val);
        availableInFull.SetActive(false);
    }
}
