/*
 * Lets a hand act as a pointer. Each frame the object snaps to the chosen local hand, casts a ray
 * along its up axis, and keeps the RaycastSelectableObject hit, if any. OnInputEvent then calls
 * Interact on that target. The line runs from the pointer to the lineTo object and turns green on
 * any hit.
 */
using Autohand;
using UnityEngine;
using VXR;

/// <summary>
/// Attached to player hand. Detects raycasts from hand to objects in the environment
/// </summary>
public class RaycastHandPointer : MonoBehaviour
{
    [SerializeField] private LineRenderer lineRenderer;
    [SerializeField] private GameObject lineTo;
    [Header("Which hand does this pointer follow?")] [SerializeField] private bool isRightHand = true;
    
    [Header("Raycast")][SerializeField] private float maxDistance = 5f;
    /// <summary>
    /// -1 sets every bit, so by default every layer is hit.
    /// </summary>
    [SerializeField] private LayerMask interactableLayers = -1;
    /// <summary>
    /// Cleared at the start of each raycast, so it only holds what the latest ray found.
    /// </summary>
    private RaycastSelectableObject currentTarget;
    
    /// <summary>
    /// If raycast target found, respond
    /// </summary>
    public void OnInputEvent()
    {
        Debug.Log("Interact pressed");
        if (currentTarget == null) return;
        
        currentTarget.Interact();
    }

    private Hand playerRightHand;
    private Hand PlayerRightHand
    {
        get
        {
            // Fetched from the local player manager on first use and then cached.
            if (playerRightHand == null)
            {
                playerRightHand = LocalPlayerManager.GetInstance.RightHand.Hand;
            }

            return playerRightHand;
        }
    }

    private Hand playerLeftHand;
    private Hand PlayerLeftHand
    {
        get
        {
            if (playerLeftHand == null)
            {
                playerLeftHand = LocalPlayerManager.GetInstance.LeftHand.Hand;
            }

            return playerLeftHand;
        }
    }

    
    private void Update()
    {
        FollowHand();
        UpdateRaycast();
    }

    /// <summary>
    /// This pointer should be attached to one of player's hands. This method checks to which hand this script is
    /// </summary>
    private void FollowHand()
    {
        // Both hands must be found before either is followed, so a missing left hand also stops a
        // right-hand pointer.
        if (PlayerRightHand == null) return;
        if (PlayerLeftHand == null) return;
        
        if (isRightHand)
        {
            transform.position = PlayerRightHand.transform.position;
            transform.rotation = PlayerRightHand.transform.rotation;
            return;
        }

        if (!isRightHand)
        {
            transform.position = PlayerLeftHand.transform.position;
            transform.rotation = PlayerLeftHand.transform.rotation;
            return;
        }
    }
    
    /// <summary>
    /// Update this pointer's raycast results
    /// </summary>
    private void UpdateRaycast()
    {
        currentTarget = null;
        lineRenderer.positionCount = 2;

        if (Physics.Raycast(new Ray(transform.position, transform.up), out var hit, maxDistance, interactableLayers))
        {
            // Any hit turns the line green, even when the collider has no RaycastSelectableObject
            // in its parents; currentTarget then stays null.
            currentTarget = hit.collider.GetComponentInParent<RaycastSelectableObject>();
            lineRenderer.startColor = Color.green;
        }
        else
        {
            lineRenderer.startColor = Color.white;
        }

        lineRenderer.SetPosition(0, transform.position);
        // The end point is lineTo, not the hit point, so the line's length does not follow hits.
        lineRenderer.SetPosition(1, lineTo.transform.position);
        
        Debug.DrawRay(transform.position, transform.up * maxDistance, currentTarget ? Color.green : Color.red);
    }
}
