/*
 * Works in two latched stages over CheckSoap wash points: Washed is set once every point has soap,
 * and only then does the rinse check run until no point has any. Enable and disable show or hide
 * the points, and the polling still reads their flags.
 */
using System;
using UnityEngine;

/// <summary>
/// Polls every wash point each frame. Fires onTriggerHasSoap once all are soaped, then
/// onTriggerHasNoSoap once all are rinsed.
/// </summary>
public class WashCheck : MonoBehaviour
{
    [SerializeField] private GameObject[] WashPoints;

    public event EventHandler onTriggerHasSoap;
    public event EventHandler onTriggerHasNoSoap;

    bool Washed;
    bool Rinsed;
    /// <summary>
    /// Tallies of points with and without soap, rebuilt from zero on each check.
    /// </summary>
    int hasSoap;
    int hasNoSoap;

    void Start()
    {
        hasSoap = 0;
    }

    void Update()
    {
        if(!Washed)
        {
            // With an empty WashPoints array, both tallies equal the zero length, so both events
            // fire in the first Update.
            CheckHasSoap();
        }

        if(Washed && !Rinsed)
        {
            CheckHasNoSoap();
        }
    }

    private void CheckHasSoap()
    {
        hasSoap = 0;

        foreach (GameObject point in WashPoints)
        {
            // Every entry must carry a CheckSoap, since the result is read without a null check
            // here.
            if(point.GetComponent<CheckSoap>().GetSoapBool())
            {
                hasSoap += 1; 
            }
        }

        // Once set, Washed stops this check, so onTriggerHasSoap fires only once even if a point
        // later loses its soap.
        if(hasSoap == WashPoints.Length)
        {
            Washed = true;
            onTriggerHasSoap?.Invoke(this, System.EventArgs.Empty);
        }
    }

    private void CheckHasNoSoap()
    {
        hasNoSoap = 0;

        foreach (GameObject point in WashPoints)
        {
            if(!point.GetComponent<CheckSoap>().GetSoapBool())
            {
                hasNoSoap += 1; 
            }
        }

        // Latched too: a finished part must not answer for the rinse of a later one.
        if(hasNoSoap == WashPoints.Length)
        {
            Rinsed = true;
            onTriggerHasNoSoap?.Invoke(this, System.EventArgs.Empty);
        }
    }

    public void EnableWashPoints()
    {
        foreach (GameObject point in WashPoints)
        {
            var check = point.GetComponent<CheckSoap>();
            
            if(check != null)
            {
                check.gameObject.SetActive(true);
            }
            
            
        }
    }

    public void DisableWashPoints()
    {
        foreach (GameObject point in WashPoints)
        {
            var check = point.GetComponent<CheckSoap>();

            if(check != null)
            {
                check.gameObject.SetActive(false);
            }
            
            
        }
    }
}
