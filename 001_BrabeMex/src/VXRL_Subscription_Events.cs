/*
 * Raises one of two UnityEvents depending on whether the logged-in account owns a purchase whose
 * productID begins with ProductToCheck. The check runs when a module is joined and entered, or on
 * demand.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using BrabeMex.Startup;

public class VXRL_Subscription_Events : VXRLCallbacksPun
{
    [SerializeField] private string ProductToCheck = "vxrsub";
    public UnityEvent ProductApprovedEvent;
    public UnityEvent ProductNotApprovedEvent;
    /// <summary>
    /// This inspector toggle acts as a one-shot trigger: Update runs one check and then clears it.
    /// </summary>
    [SerializeField] bool ManualCheck;
   


    public override void OnModuleJoinedAndEntered(VXRLModuleInfo module)
    {
        CheckPlayerPermissions();
    }

    public void CheckPlayerPermissions()
    {
        Debug.Log(VXRAccount.Instance.accountInfo.name + " CHECKED.");
        if (VXRAccount.Instance && VXRAccount.Instance.IsLoggedIn && VXRAccount.Instance.purchases.Count > 0
            && VXRAccount.Instance.purchases.Any(p => p.productID.StartsWith(ProductToCheck)))
        {
            Debug.Log(VXRAccount.Instance.accountInfo.name + " APPROVED.");
            ProductApprovedEvent.Invoke();
        }
        else
        {
            Debug.Log(VXRAccount.Instance.accountInfo.name + " REJECTED.");
            ProductNotApprovedEvent.Invoke();
        }
    }

    private void Update()
    {
        if (ManualCheck)
        {
            CheckPlayerPermissions();
            ManualCheck = false;
        }
    }

}
