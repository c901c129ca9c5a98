/*
 * Drives desktop teleporting from one input action: pressing it starts aiming and releasing it
 * teleports. When a VXRLTeleportSource is assigned, starting and executing the teleport are handed
 * to it. Otherwise Update raycasts from the mouse position through the camera, places the reticle
 * at the hit and marks it valid or invalid, and release moves the player to the last hit.
 * StartTeleport and CancelTeleport run the press and release paths for callers that don't use the
 * input action. Nothing runs while the movement component's allowMovement is false.
 */
using UnityEngine;
using NaughtyAttributes;
using UnityEngine.InputSystem;

public class TeleportRaycaster_Desktop : MonoBehaviour
{
    public LayerMask selectionMask;
    [Header("Settings")]
    public float range = 50f;
    [Header("References")]
    public Camera playerCamera;
    public bool RequireTag;
    [ShowIf("RequireTag")]
    public string teleportTag;
    public CharacterController player;
    public Autohand.AutoHandPlayer AHPlayer;
    public AutohandTeleporter AHTeleport;
    public GameObject teleportReticle;
    public TeleportPointManager_Desktop telePointManager;
    public VXRLTeleportSource teleportSource;
    public VXRL_PlayerMovement_Desktop PlayerManager;

    /// <summary>
    /// Last raycast hit from Update; TeleportCharacter reads its point, so it only matters while
    /// validTele is true.
    /// </summary>
    private RaycastHit hit;
    private bool validTele = false;
    [Header("Teleport Action")]
    [SerializeField] private InputAction TeleportAction;
    /// <summary>
    /// Enabling and subscribing here are paired with disabling and unsubscribing in OnDisable, so
    /// handlers are not added twice across enable cycles.
    /// </summary>
    void OnEnable()
    {
        TeleportAction.Enable();
        TeleportAction.performed += TeleportAction_performed;
        TeleportAction.canceled += TeleportAction_canceled;
    }

    void OnDisable()
    {
        TeleportAction.Disable();
        TeleportAction.performed -= TeleportAction_performed;
        TeleportAction.canceled -= TeleportAction_canceled;
    }

    /// <summary>
    /// Release path. Without a teleport source, the player moves only if the last raycast was valid
    /// and the reticle is showing; the reticle is hidden either way.
    /// </summary>
    private void TeleportAction_canceled(InputAction.CallbackContext obj)
    {
        if (PlayerManager.allowMovement == false)
        {
            return;
        }

        if (teleportSource)
        {
            teleportSource.ManualExecuteTeleport();
        }
        else
        {
            if (validTele == true && teleportReticle.activeSelf)
            {
                TeleportCharacter();
            }

            teleportReticle.SetActive(false);
        }

            
        
    }

    /// <summary>
    /// Press path: starts the source's teleport, or shows the local reticle so Update begins
    /// raycasting.
    /// </summary>
    private void TeleportAction_performed(InputAction.CallbackContext obj)
    {
        if (PlayerManager.allowMovement == false)
        {
            return;
        }

        if (teleportSource)
        {
            teleportSource.ManualStartTeleport();
        }
        else
        {
            if (teleportReticle && teleportReticle.activeSelf == false)
            {
                teleportReticle.SetActive(true);
            }
        }
        
    }

    /// <summary>
    /// Allows a single button teleport setup(required for AbxR with single button)
    /// </summary>
    public void StartTeleport()
    {
        if (PlayerManager.allowMovement == false)
        {
            return;
        }

        if (teleportSource)
        {
            teleportSource.ManualStartTeleport();
        }
        else
        {
            if (teleportReticle && teleportReticle.activeSelf == false)
            {
                teleportReticle.SetActive(true);
            }
        }
        
    }

    /// <summary>
    /// Allows a single button teleport setup(required for AbxR with single button)
    /// </summary>
    public void CancelTeleport()
    {
        if (PlayerManager.allowMovement == false)
        {
            return;
        }

        if (teleportSource)
        {
            teleportSource.ManualExecuteTeleport();
        }
        else
        {
            if (validTele == true && teleportReticle.activeSelf)
            {
                TeleportCharacter();
            }

            teleportReticle.SetActive(false);
        }
        
    }

    // Update is called once per frame
    void Update()
    {
        // While movement is blocked, an assigned teleport source is cancelled and then executed
        // every frame, and the local reticle logic is skipped.
        if (PlayerManager.allowMovement == false)
        {
            if (teleportSource)
            {
                teleportSource.ManualCancelTeleport();
                teleportSource.ManualExecuteTeleport();
            }
            return;
        }
        if (!teleportReticle)
            return;
        
        //Only do this here if in desktop mode
        if (teleportReticle.activeSelf && !teleportSource)
        {
            // Without a mouse, the ray is cast from screen point (0, 0).
            Vector2 pointerPosition = Mouse.current != null ? Mouse.current.position.ReadValue() : Vector2.zero;

            //Ignore this if the teleport controller is currently active
            //The teleport controller will handle the raycast instead
            if (Physics.Raycast(playerCamera.ScreenPointToRay(pointerPosition), out hit, range, selectionMask))
            {

                teleportReticle.transform.position = hit.point;

                //Make a note of these statements as you could condense the statement to just relaying on the none required tag option
                //But I think its more readable as is so I kept it
                if ((RequireTag && hit.transform.CompareTag(teleportTag)) || !RequireTag)
                {
                    telePointManager.SetValidPoint();
                    validTele = true;
                }
                else
                {
                    telePointManager.SetInvalidPoint();
                    validTele = false;
                }
                    
            }
            else
            {
                telePointManager.SetInvalidPoint();
                validTele = false;
            }
                
            
            if (PlayerManager.allowMovement == false)
            {
                teleportReticle.SetActive(false);
                telePointManager.SetInvalidPoint();
                validTele = false;
            }
        }
            
        
    }

    /// <summary>
    /// Targets the hit point raised by 0.1 on y. With an Autohand player assigned, the move goes
    /// through the Autohand teleporter's position-only teleport. Otherwise the CharacterController
    /// is disabled around the position change, because an enabled controller can override a
    /// directly set transform position.
    /// </summary>
    private void TeleportCharacter()
    {
        Vector3 desiredLoc = hit.point;

        desiredLoc.y += 0.1f;

        if (AHPlayer)
        {
            AHTeleport.TeleportPlayerPositionOnly(desiredLoc);
        }
        else
        {
            player.enabled = false;
            player.transform.position = desiredLoc;
            player.enabled = true;
        }
            
    }
}
