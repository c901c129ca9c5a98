using System;
using UnityEngine;

/// <summary>
/// Polls every wash point each frame. Fires onTriggerHasSoap once all are soaped, then
/// onTriggerHasNoSoap while all are rinsed.
/// </summary>
public class WashCheck : MonoBehaviour
{
    [SerializeField] private GameObject[] WashPoints;

    public event EventHandler onTriggerHasSoap;
    public event EventHandler onTriggerHasNoSoap;

    bool Washed;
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
            CheckHasSoap();
        }

        if(Washed)
        {
            CheckHasNoSoap();
        }
    }

    private void CheckHasSoap()
    {
        // Recounted from zero every frame.
        hasSoap = 0;

        foreach (GameObject point in WashPoints)
        {
            // Every entry must carry a CheckSoap.
            if(point.GetComponent<CheckSoap>().GetSoapBool())
            {
                hasSoap += 1; 
            }
        }

        // An empty array matches at once, since 0 equals a Length of 0.
        if(hasSoap == WashPoints.Length)
        {
            // Latched, so the soaped event fires only once and checking switches to rinsing.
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

        // Not latched: this fires every frame while all points stay rinsed, so listeners must
        // tolerate repeats.
        if(hasNoSoap == WashPoints.Length)
        {
            onTriggerHasNoSoap?.Invoke(this, System.EventArgs.Empty);
        }
    }

    public void EnableWashPoints()
    {
        foreach (GameObject point in WashPoints)
        {
            var check = point.GetComponent<CheckSoap>();
            
            // Points without CheckSoap are skipped here.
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
