/*
 * Moves the local Autohand player to a target point behind a screen fade, in three stages. The
 * start stage fades out, freezes the player and makes both hand bodies kinematic. The mid stage
 * moves the player, and any extra objects, while the screen is covered. The end stage fades back
 * in and unfreezes the player. If no player is found, or a teleport is already running, the call
 * only raises the failure callbacks. Per-call callbacks are parked in the Latest* fields so every
 * stage can raise them, and Update forces the end stage if a teleport outlasts three fade times.
 */
using System;
using System.Threading.Tasks;
using Autohand;
using UnityEngine;
using SELSABEXPlayerColorFilter = VXRLPlayerColorFilter;

public class AutohandTeleporter : MonoBehaviour
{
    /// <summary>
    /// Filled from LocalPlayerManager on first use and checked again on every call, so a missing
    /// player fails without throwing.
    /// </summary>
    private AutoHandPlayer cachedPlayer = null;
    /// <summary>
    /// Seconds for each half of the fade. It also scales Update's timeout (x3) and cooldown (x2):
    /// 0.25 gives a 0.75 s timeout and a 0.5 s cooldown.
    /// </summary>
    public float TeleportFadeTime = 0.25f;
    [SerializeField] Color TeleportFadeColor = Color.black;

    //Three main event call timings, all the same, for an android-like experience in both Homes and Creator Spaces
    public Action onStartTeleport;
    public Action onFinishTeleport;
    public Action onScreenBlack;
    public Action onFailedTeleport;

    /// <summary>
    /// Set in the start stage and cleared in the end stage; InternalTeleport rejects calls while it
    /// is true.
    /// </summary>
    public bool CurrentlyTeleporting = false;
    /// <summary>
    /// Time.time when the start stage ran; Update measures the timeout from it.
    /// </summary>
    float StartTeleportTime;

    /// <summary>
    /// Callbacks of the most recently accepted call; each accepted call overwrites them.
    /// </summary>
    Action LatestStartEvent;
    Action LatestMidEvent;
    Action LatestEndEvent;

    /// <summary>
    /// Seconds left before Update may check the timeout again.
    /// </summary>
    float cooldown;


    public void TeleportPlayer(Transform point)
    {
         TeleportPlayerWithRotation(point);
    }

    public void TeleportPlayerWithRotation(Transform point)
    {
        InternalTeleport(point.position, true, point.rotation);
    }

    public void TeleportPlayerWithRotation_Point(Vector3 point, Quaternion rot)
    {
        InternalTeleport(point, true, rot);
    }

    /// <summary>
    /// Leaves rotation unchanged, because shouldRotate defaults to false.
    /// </summary>
    public void TeleportPlayerPositionOnly(Vector3 point)
    {
        InternalTeleport(point);
    }
    
    /// <summary>
    /// teleportObject is placed exactly on the point and additionalTeleports are shifted by the
    /// same offset. The held-object flags release, and optionally destroy, what each hand holds
    /// before the fade.
    /// </summary>
    public async Task InternalTeleport(Vector3 transformPoint, bool shouldRotate = false, Quaternion rotationPoint = default, GameObject teleportObject = null, Transform[] additionalTeleports = null, bool shouldReleaseHeldObjects = false, bool shouldDestroyHeldObjects = false, Action startEvent = null, Action midEvent = null, Action endEvent = null, Action failedEvent = null, bool resetVelocity = true)
    {
        if (!cachedPlayer)
        {
            cachedPlayer = LocalPlayerManager.GetInstance.aHPlayer;
        }
        if (!cachedPlayer)
        {
            // The per-call failure hook fires before the shared one.
            failedEvent?.Invoke();
            onFailedTeleport?.Invoke();
            return;
        }

        if (CurrentlyTeleporting)
        {
            failedEvent?.Invoke();
            onFailedTeleport?.Invoke();
            return;
        }
           

        // Stored only after both guards, so a rejected call cannot replace the hooks of a teleport
        // already running.
        LatestStartEvent = startEvent;
        LatestMidEvent = midEvent;
        LatestEndEvent = endEvent;

        //Use this space for anything that irreversibly alters a player - AFTER we can be sure no teleport is already occuring!

        if(shouldReleaseHeldObjects | shouldDestroyHeldObjects)
        {
            Grabbable heldLeft = LocalPlayerManager.GetInstance.aHPlayer.handLeft.GetHeld();
            if (heldLeft != null)
            {
                heldLeft.ForceHandsRelease();
                // The hands release the object before Destroy runs on it.
                if(shouldDestroyHeldObjects)
                Destroy(heldLeft.gameObject);
            }
                
            Grabbable heldRight = LocalPlayerManager.GetInstance.aHPlayer.handRight.GetHeld();
            if (heldRight != null)
            {
                heldRight.ForceHandsRelease();
                if (shouldDestroyHeldObjects)
                    Destroy(heldRight.gameObject);
            }
        }

        //The actual execution of the majority of the tp

        await InternalStartTeleport();
        // Runs between the two awaits, while the screen is fully faded.
        InternalMidTeleport(transformPoint, shouldRotate, rotationPoint, teleportObject, additionalTeleports, resetVelocity);
        await InternalEndTeleport();

        //Force a wait for a frame before allowing anything else to potentially begin again. Physics occur between frames, and this'll fix a lot of velocity issues
        await Awaitable.NextFrameAsync();

    }


    /// <summary>
    /// Kinematic hand bodies stop physics from dragging the hands while the player is moved; the
    /// stage then waits one fade time.
    /// </summary>
    private async Task InternalStartTeleport()
    {
        StartTeleportTime = Time.time;
        onStartTeleport?.Invoke();
        LatestStartEvent?.Invoke();

        SELSABEXPlayerColorFilter.FadePanelChange(TeleportFadeColor, TeleportFadeTime, true);
        CurrentlyTeleporting = true;

        LocalPlayerManager.GetInstance.SetFreezeState(LocalPlayerManager.FreezeReason.Teleport, true);
        cachedPlayer.handLeft.body.isKinematic = true;
        cachedPlayer.handRight.body.isKinematic = true;


        await Awaitable.WaitForSecondsAsync(TeleportFadeTime);
    }
    private void InternalMidTeleport(Vector3 transformPoint, bool shouldRotate, Quaternion rotationPoint, GameObject teleportObject, Transform[] additionalTeleports, bool resetVelocity)
    {
        if (teleportObject != null)
        {
            // The offset is taken before teleportObject moves. Example: object at (1,0,0) and
            // target (4,0,0) give diff (3,0,0), so each additional transform moves +3 on x and
            // keeps its relative placement.
            Vector3 diff = transformPoint - teleportObject.transform.position;

            teleportObject.transform.position = transformPoint;

            if (additionalTeleports != null)
            {
                foreach (var add in additionalTeleports)
                {
                    add.position += diff;
                }
            }
        }

        onScreenBlack?.Invoke();
        LatestMidEvent?.Invoke();

        // The player moves after the mid hooks have run.
        cachedPlayer.SetPosition(transformPoint);
        // The player arrives at rest unless the caller keeps its motion.
        if (resetVelocity && cachedPlayer.body != null)
        {
            cachedPlayer.body.linearVelocity = Vector3.zero;
        }
        if (shouldRotate)
        {
            cachedPlayer.SetRotation(rotationPoint);
        }

        // After the player moves, both hands' follow components are set to move and have their
        // location reset.
        cachedPlayer.handLeft.handFollow.SetMoveTo(true);
        cachedPlayer.handRight.handFollow.SetMoveTo(true);

        cachedPlayer.handLeft.handFollow.ResetHandLocation();
        cachedPlayer.handRight.handFollow.ResetHandLocation();

        // The avatar controller is optional; the height correction is queued only when one exists.
        if (LocalPlayerManager.GetInstance.avatarController)
        {
            LocalPlayerManager.GetInstance.avatarController.UpdateCorrectHeightOnNextFixedUpdate();
        }
    }
    private async Task InternalEndTeleport()
    {
        // Fades to ColorFilter_Controller.CurrentColor, and unfreezes only after the fade-in wait.
        SELSABEXPlayerColorFilter.FadePanelChange(ColorFilter_Controller.CurrentColor, TeleportFadeTime, false);
        await Awaitable.WaitForSecondsAsync(TeleportFadeTime);

        LocalPlayerManager.GetInstance.SetFreezeState(LocalPlayerManager.FreezeReason.Teleport, false);
        cachedPlayer.handLeft.body.isKinematic = false;
        cachedPlayer.handRight.body.isKinematic = false;

        // Cleared before the end hooks run, so an end hook may start a new teleport.
        CurrentlyTeleporting = false;
        onFinishTeleport?.Invoke();
        LatestEndEvent?.Invoke();
     
    }


    //Emergency Cooldown check, to try and prevent weird softlocks.
    void Update()
    {
        // While the cooldown runs, the rescue cannot fire again on every frame.
        if (cooldown > 0)
        {
            cooldown -= Time.deltaTime;
            return;
        }

        // With a fade of 0.25, a teleport still running 0.75 s after its start is ended here, and
        // checks pause for 0.5 s.
        if (CurrentlyTeleporting && Time.time - StartTeleportTime > TeleportFadeTime * 3)
        {
            //okay. we took too long to teleport. Emergency Rescue!
            cooldown = TeleportFadeTime * 2;
            // Not awaited; the end stage finishes on its own.
            InternalEndTeleport();
        }
    }
}
