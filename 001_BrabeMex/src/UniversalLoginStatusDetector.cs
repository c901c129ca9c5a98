using UnityEngine;
using UnityEngine.Events;
using BrabeMex.Startup;

/// <summary>
/// Turns the account state into UnityEvents on Start and again after each reload completes, so
/// scene objects can react to each account type.
/// </summary>
public class UniversalLoginStatusDetector : VXRLCallbacks
{
    public UnityEvent NotLoggedIn;
    public UnityEvent LoggedIn;
    public UnityEvent FreeAccount;
    public UnityEvent PaidAccount;
    public UnityEvent EmployeeAccount;
    public UnityEvent NotEmployeeAccount;
    public UnityEvent DemoAccount;
    public UnityEvent NotDemoAccount;

    public void Start()
    {
        InvokeEvents();
    }

    public override void OnReloadComplete()
    {
        InvokeEvents();
    }

    private void InvokeEvents()
    {
        // With no account instance, no event fires at all.
        if (!VXRAccount.Instance)
            return;

        // A logged-out user gets only NotLoggedIn.
        if (VXRAccount.Instance.IsLoggedIn == false)
        {
            NotLoggedIn?.Invoke();
            return;
        }

        LoggedIn?.Invoke();

        // Free accounts stop after LoggedIn and FreeAccount, so the demo and employee pairs fire
        // only for paid accounts, which get PaidAccount, one of DemoAccount or NotDemoAccount, and
        // one of EmployeeAccount or NotEmployeeAccount.
        if (VXRAccount.Instance.IsLoggedInFreeAccount == true)
        {
            FreeAccount?.Invoke();
            return;
        }
        else
        {
            PaidAccount?.Invoke();

            if (VXRAccount.Instance.IsLoggedInDemoAccount)
            {
                DemoAccount?.Invoke();
            }
            else
            {
                NotDemoAccount?.Invoke();
            }
        }

        if (VXRAccount.Instance.IsLoggedInEmployee)
        {
            EmployeeAccount?.Invoke();
        }
        else
        {
            NotEmployeeAccount?.Invoke();
        }
    }
}
