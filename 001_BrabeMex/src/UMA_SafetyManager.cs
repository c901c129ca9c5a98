using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UMA; // Added for UMA context
using UMA.CharacterSystem; // Added for DynamicCharacterAvatar

/// <summary>
/// Manages safe initialization and access to UMA-dependent features
/// Fixes timing issues between UMA context and avatar loading
/// </summary>
public class UMA_SafetyManager : MonoBehaviour
{
    [Header("Safety Settings")]
    [SerializeField] private float initializationDelay = 0.5f; // Default wait after context is ready
    [SerializeField] private int maxRetryAttempts = 5;
    [SerializeField] private float retryDelay = 0.2f; // Shorter delay between retries
    
    public static UMA_SafetyManager Instance { get; private set; }
    
    private bool isUMAReady = false;
    public bool IsUMAReady => isUMAReady;
    
    private List<Action> pendingUMAOperations = new List<Action>();
    
    /// <summary>
    /// The first instance wins and survives scene loads; a later copy destroys its whole
    /// GameObject, along with any other components on it.
    /// </summary>
    private void Awake()
    {
        // Singleton setup
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            StartCoroutine(InitializeUMA());
        }
        else
        {
            Destroy(gameObject);
        }
    }
    
    /// <summary>
    /// Waits for UMA to be fully initialized before allowing operations
    /// </summary>
    private IEnumerator InitializeUMA()
    {
        // Polls once per frame with no timeout; if no UMA context ever appears, the manager never
        // becomes ready and queued operations never run.
        Debug.Log("UMA Safety Manager: Waiting for UMA Context...");
        
        // Keep checking until the global UMA Context is found
        while (UMAContextBase.Instance == null)
        {
            yield return null;
        }

        Debug.Log("UMA Safety Manager: UMA Context found. Starting initialization...");

        // Wait a couple of frames for the context to fully settle
        yield return new WaitForEndOfFrame();
        // Total settle time is two end-of-frame waits plus initializationDelay, so with the
        // default 0.5 it is about half a second after the context is found.
        yield return new WaitForEndOfFrame();
        
        // Additional delay to ensure everything is truly stable
        yield return new WaitForSeconds(initializationDelay);
        
        // Set before draining the queue, so an operation that calls SafeUMAOperation during the
        // drain runs at once instead of being added to the list being iterated.
        isUMAReady = true;
        Debug.Log("UMA Safety Manager: UMA is now ready.");
        
        // Execute any pending operations
        Debug.Log($"Executing {pendingUMAOperations.Count} pending UMA operations.");
        foreach (var operation in pendingUMAOperations)
        {
            // Each queued operation is isolated, so one that throws does not stop the rest.
            try
            {
                operation?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogError($"Error executing pending UMA operation: {e.Message}\n{e.StackTrace}");
            }
        }
        // Cleared after the drain, so each queued operation runs only once.
        pendingUMAOperations.Clear();
        
        Debug.Log("UMA Safety Manager initialized successfully");
    }
    
    /// <summary>
    /// Safely execute UMA-dependent operations
    /// </summary>
    public void SafeUMAOperation(Action operation)
    {
        // Before readiness the action is queued and later runs inside the initialisation
        // coroutine; a null action is queued too and then skipped.
        if (isUMAReady)
        {
            try
            {
                operation?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogError($"Error in UMA operation: {e.Message}\n{e.StackTrace}");
            }
        }
        else
        {
            Debug.LogWarning("UMA not ready. Queuing operation.");
            pendingUMAOperations.Add(operation);
        }
    }
    
    /// <summary>
    /// Safely get DynamicCharacterAvatar with retry logic
    /// </summary>
    public DynamicCharacterAvatar SafeGetDynamicCharacterAvatar(GameObject target)
    {
        if (target == null) return null;
        
        var avatar = target.GetComponent<DynamicCharacterAvatar>();
        if (avatar != null) return avatar;
        
        // If no avatar found, start retry process
        Debug.LogWarning($"DynamicCharacterAvatar not found on {target.name}. Starting retry logic.");
        // Retries only log their outcome; the caller still gets null now. With the defaults of 5
        // attempts and 0.2, checks fire at 0.2, 0.4, 0.6, 0.8 and 1.0 seconds.
        for (int i = 0; i < maxRetryAttempts; i++)
        {
            StartCoroutine(RetryGetAvatar(target, i));
        }
        
        return null; // Return null immediately, operations should wait for retry
    }
    
    private IEnumerator RetryGetAvatar(GameObject target, int attempt)
    {
        yield return new WaitForSeconds(retryDelay * (attempt + 1));
        
        if (target != null)
        {
            var avatar = target.GetComponent<DynamicCharacterAvatar>();
            if (avatar != null)
            {
                Debug.Log($"Successfully found DynamicCharacterAvatar on attempt {attempt + 1} for {target.name}");
            }
            else
            {
                Debug.LogWarning($"Attempt {attempt + 1} to find DynamicCharacterAvatar on {target.name} failed.");
            }
        }
    }
    
    /// <summary>
    /// Check if UMA data is fully loaded and valid
    /// </summary>
    public bool IsUMADataValid(DynamicCharacterAvatar avatar)
    {
        // Valid means the avatar, its active race and that race's data are all non-null; the first
        // missing one is logged.
        if (avatar == null)
        {
            Debug.LogWarning("IsUMADataValid check failed: Avatar is null.");
            return false;
        }
        
        if (avatar.activeRace == null)
        {
            Debug.LogWarning($"IsUMADataValid check failed: Active race is null for {avatar.name}.");
            return false;
        }
        
        if (avatar.activeRace.data == null)
        {
            Debug.LogWarning($"IsUMADataValid check failed: Active race data is null for {avatar.name}.");
            return false;
        }
        
        return true;
    }
    
    private void OnDestroy()
    {
        // Only the registered instance clears the static, so destroying a duplicate leaves the
        // singleton in place.
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
