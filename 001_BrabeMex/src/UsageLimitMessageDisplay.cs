using System;
using System.Collections.Generic;
using UnityEngine;

public class UsageLimitMessageDisplay : MonoBehaviour
{
    public static UsageLimitMessageDisplay Instance { get; private set; }
    public enum UsageLimitType { FreeLimit, FreeAccountLimit, PaidAccountLimit }

    public GameObject freeLimitMessage;
    public GameObject freeAccountLimitMessage;
    public GameObject paidAccountLimitMessage;

    public void Awake()
    {
        // Singleton pattern
        if (Instance != null && Instance != this)
        {
            Destroy(this); // Destroy this specific script instance
            return;
        }
        Instance = this;
    }

    /// <summary>
    /// Nothing shown dequeues or runs these actions.
    /// </summary>
    private readonly Queue<Action> mainThreadActions = new Queue<Action>();

    // Shows the appropriate usage limit message based on the user's tier
    public void ShowUsageLimitMessage()
    {
        // The action is queued and never run here, so the value returned is the FreeLimit default
        // set before queuing.
        var usageLimitType = CheckUsageType();
        switch (usageLimitType)
        {
            case UsageLimitType.FreeLimit:
                // Anonymous users who hit their usage limit
                freeLimitMessage.SetActive(true);
                break;

            case UsageLimitType.FreeAccountLimit:
                // Authenticated users on the "free" tier hitting their usage limit
                freeAccountLimitMessage.SetActive(true);
                break;

            case UsageLimitType.PaidAccountLimit:
                // Authenticated users on the "paid" tier hitting their usage limit
                paidAccountLimitMessage.SetActive(true);
                break;

            // Every enum value is handled above, so this only runs for a value cast from outside
            // the enum.
            default:
                Debug.LogError($"Received usage limit for unhandled tier: {usageLimitType}. Falling back to anon limit message.");
                break;
        }
    }

    public UsageLimitType CheckUsageType()
    {
        Debug.Log("HandleLimitReached: Method started. Attempting to enqueue action.");
        UsageLimitType usageLimitType = UsageLimitType.FreeLimit;
        // The lambda changes a captured local after this method has already returned, so its
        // result never reaches the caller.
        mainThreadActions.Enqueue(() =>
        {
            Debug.Log("Handling usage limit reached on main thread (DEQUEUED).");
            string userTier = "";
            Debug.Log("User tier: " + userTier);

            if (userTier == "anon")
            {
                // Anonymous users who hit their usage limit
                usageLimitType = UsageLimitType.FreeLimit;
            }
            else if (userTier == "free")
            {
                // Authenticated users on the "free" tier hitting their usage limit
                usageLimitType = UsageLimitType.FreeAccountLimit;
            }
            else if (userTier == "paid")
            {
                // Authenticated users on the "paid" tier hitting their usage limit
                usageLimitType = UsageLimitType.PaidAccountLimit;
            }
            else
            {
                Debug.LogError($"Received usage limit for unhandled tier: {userTier}. Falling back to anon limit message.");
                usageLimitType = UsageLimitType.FreeLimit;
            }
        });

        return usageLimitType;

    }
}
