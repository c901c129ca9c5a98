/*
 * Networked teleport trigger for a shared room. A public call broadcasts a named Photon message;
 * each client runs the handler registered for that name in LazyRegister. The handler either pilots
 * to a module or moves the local player to a fixed location. After that move, it marks this
 * instance as the current destination, clears the paired instance and, after a one-second delay,
 * re-enables the destination's teleport button.
 */
using NaughtyAttributes;
using Photon.Pun;
using System.Collections;
using TelegramSystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.XR.Interaction.Toolkit.UI;

public class TeleportClass : MonoBehaviourPun, ILazyTelegram
{
    /// <summary>
    /// When set, the Start check can disable the canvas or the raycaster on non-master clients.
    /// </summary>
    [SerializeField] private bool masterClientButtonOnly;
    [SerializeField, ShowIf("masterClientButtonOnly")] private bool disableCanvasEntirelyIfNotMaster;
    [SerializeField, ShowIf("masterClientButtonOnly")] private bool disableTDGRIfNotMaster;
    [SerializeField] private Canvas canvas;
    [SerializeField] private TrackedDeviceGraphicRaycaster trackedDeviceGraphicRaycaster;
    [SerializeField] private bool teleportToModule;
    /// <summary>
    /// Paired instance whose isInDestination is cleared when this one teleports.
    /// </summary>
    [SerializeField, HideIf("teleportToModule")] private TeleportClass otherTeleportClass;
    [SerializeField, ShowIf("teleportToModule")] private InRoomPiloting inRoomPilotingRef;
    [SerializeField, ShowIf("teleportToModule")] private string moduleName;
    [SerializeField, HideIf("teleportToModule")] private TeleportClassDestination destinationParentObject;
    [SerializeField, HideIf("teleportToModule")] private Transform teleportLocation;
    [SerializeField] private UnityEvent beforeTeleportEvent;
    [SerializeField, ShowIf("teleportToModule")] private UnityEvent moduleIsNotPurchasedEvent;
    [HideIf("teleportToModule")]
    public UnityEvent afterTeleportEvent;
    [HideIf("teleportToModule")]
    public UnityEvent delayedAfterTeleportEvent;

    /// <summary>
    /// Tracks whether DoActionAfterDelay is pending, so a new teleport can cancel it first.
    /// </summary>
    private bool isRunningCoroutineAction;
    private Coroutine cachedCoroutine;
    [HideInInspector] public bool isInDestination = false;

    private void Start()
    {
        if(masterClientButtonOnly)
        {
            StartCoroutine(DisableCanvasIfNotMasterClient());
        }
    }

    /// <summary>
    /// Waits until the client is in a room, because master status is only known there. It checks
    /// once; a later master switch does not re-enable anything.
    /// </summary>
    private IEnumerator DisableCanvasIfNotMasterClient()
    {
        yield return new WaitUntil(() =>  { return PhotonNetwork.InRoom; });

        if(!PhotonNetwork.IsMasterClient)
        {
            if(disableCanvasEntirelyIfNotMaster)
            {
                canvas.enabled = false;
            }

            if(disableTDGRIfNotMaster)
            {
                trackedDeviceGraphicRaycaster.enabled = false;
            } 
        }
    }

    /// <summary>
    /// AllBuffered runs the handler on every client, including the sender, and replays it for
    /// clients that join later.
    /// </summary>
    public void TeleportClassToLocationNetworked()
    {
        photonView.SendTelegram("TeleportClass", RpcTarget.AllBuffered);
    }

    private void TeleportClassToLocation()
    {
        beforeTeleportEvent.Invoke();

        // Stops the previous delayed action, so its delayed event and button activation cannot
        // fire after this newer teleport.
        if (isRunningCoroutineAction)
        {
            StopCoroutine(cachedCoroutine);
            isRunningCoroutineAction = false;
        }

        // The module path returns early, so isInDestination, the paired instance and both
        // after-teleport events are left untouched.
        if(teleportToModule)
        {
            if(InRoomPiloting.CheckUnlockedStatus(moduleName))
            {
                inRoomPilotingRef.PilotToModule(moduleName);
                return;
            }
            else
            {
                moduleIsNotPurchasedEvent?.Invoke();
                return;
            }
        }

        // Every client moves its own local player, because the message reaches all clients.
        LocalPlayerManager.GetInstance.Teleporter.InternalTeleport(teleportLocation.position, true, teleportLocation.rotation, null, null, true, false, null, null, null, null);

        isInDestination = true;

        // Begone module destination
        if (otherTeleportClass != null)
        {
            otherTeleportClass.LeaveDestination();
        }

        // call after teleport event
        afterTeleportEvent.Invoke();

        cachedCoroutine = StartCoroutine(DoActionAfterDelay());
    }

    public void LeaveDestination()
    {
        isInDestination = false;
    }

    /// <summary>
    /// Runs once per non-module teleport, one second after afterTeleportEvent.
    /// </summary>
    public IEnumerator DoActionAfterDelay()
    {
        isRunningCoroutineAction = true;
        yield return new WaitForSeconds(1f);
        delayedAfterTeleportEvent.Invoke();
        destinationParentObject.ActivateTeleportButton();
        isRunningCoroutineAction = false;
    }

    public void SetDestinationActiveNetworked(bool active)
    {
        photonView.SendTelegram("SetDestinationActive", RpcTarget.AllBuffered, active);
    }

    private void SetDestinationActive(bool active)
    {
        destinationParentObject.gameObject.SetActive(active);
    }

    /// <summary>
    /// Hides the destination on every client unless this client has already teleported here; when
    /// isInDestination is true, nothing is sent.
    /// </summary>
    public void SetDestinationInactiveIfNotAlreadyGoingToIt()
    {
        if(!isInDestination)
        {
            SetDestinationActiveNetworked(false);
        }

    }

    /// <summary>
    /// Binds the message names used by the networked methods to their local handlers; a name sent
    /// before this runs has no handler here.
    /// </summary>
    public void LazyRegister()
    {
        Telegram.Register("TeleportClass", this.photonView, TeleportClassToLocation);
        Telegram.Register("SetDestinationActive", this.photonView, SetDestinationActive);
    }
}
