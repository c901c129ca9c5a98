/*
 * Keeps the local avatar's body on a seat while sitting. On each physics step it eases the body
 * target toward the player's horizontal position at the seat's height, then clamps its yaw against
 * the seat's exit walls. SetSitting and LeaveSeat change CurrentSeat, keep LocalPlayerManager's
 * Sitting flag in step and raise the enter and exit callbacks around the change. Exiting a module
 * runs LeaveSeat for the current seat, so the seat is released then.
 */
using System;
using UnityEngine;
using TMPro;
using NaughtyAttributes;

/// <summary>
/// shouldn't be a singleton anymore since the sitting of another player
/// at a seat would also let our player sit
/// </summary>
public class PlayerSit : VXRLCallbacks
{
    /// <summary>
    /// Null means not sitting; FixedUpdate and the yaw clamping both return at once in that case.
    /// </summary>
    [ReadOnly]
    public VXRLSitTrigger CurrentSeat;

    public Collider MainCollider;

    public Action BeforeEnterSeat;
    public Action OnEnterSeat;
    public Action OnExitSeat;


    void FixedUpdate()
    {
        // skips if we are not sitting
        if (CurrentSeat == null)
            return;

        // gets the two transforms
        Transform targetTransform = LocalPlayerManager.GetInstance.avatarController.BodyPlaceTarget.transform;
        // The target uses the player's x and z but the seat's y, so the body follows the player
        // across the floor while its height stays pinned to the seat. The lerp below moves a fixed
        // fraction per step: with a 0.02 s physics step, 0.02 × 5 = 0.1, a tenth of the remaining
        // gap.
        Vector3 player3DPosition = new Vector3(LocalPlayerManager.GetInstance.aHPlayer.transform.position.x, CurrentSeat.transform.position.y, LocalPlayerManager.GetInstance.aHPlayer.transform.position.z);

        // lerps the target transform to the new position
        targetTransform.position = Vector3.Lerp(targetTransform.position, player3DPosition, Time.fixedDeltaTime * 5f);

        // keeps the body rotation within the seat's allowed range
        ApplyRotationClamping();
    }

    /// <summary>
    /// Works on yaw relative to the seat. Either the full or the legs-only flag of a wall counts as
    /// blocking. A left block forbids negative angles and a right block forbids positive ones.
    /// </summary>
    private void ApplyRotationClamping()
    {
        if (CurrentSeat == null)
            return;

        Transform bodyTransform = LocalPlayerManager.GetInstance.avatarController.BodyPlaceTarget.transform;

        float currentYRotation = bodyTransform.eulerAngles.y;
        float seatYRotation = CurrentSeat.transform.eulerAngles.y;

        // calculate relative rotation
        float relativeRotation = Mathf.DeltaAngle(seatYRotation, currentYRotation);

        float minAngle = -180f;
        float maxAngle = 180f;

        bool blockLeft = CurrentSeat.exitingWalls.blockLeft || CurrentSeat.exitingWalls.blockLeftLegsOnly;
        bool blockRight = CurrentSeat.exitingWalls.blockRight || CurrentSeat.exitingWalls.blockRightLegsOnly;
        bool blockBack = CurrentSeat.exitingWalls.blockBack || CurrentSeat.exitingWalls.blockBackLegsOnly;

        if (blockLeft)
            minAngle = 0f;

        if (blockRight)
            maxAngle = 0f;

        // With a back wall the side flags are checked again so the range never exceeds ±90; all
        // three walls lock the body to the seat's facing.
        if (blockBack)
        {
            if (blockLeft && blockRight)
            {
                minAngle = 0f;
                maxAngle = 0f;
            }
            else if (blockLeft)
            {
                minAngle = 0f;
                maxAngle = 90f;
            }
            else if (blockRight)
            {
                minAngle = -90f;
                maxAngle = 0f;
            }
            else
            {
                minAngle = -90f;
                maxAngle = 90f;
            }
        }

        // clamp and apply
        float clampedRotation = Mathf.Clamp(relativeRotation, minAngle, maxAngle);
        // Example: seat yaw 90 and body yaw 200 give DeltaAngle 110; with only the back blocked
        // this clamps to 90, so the body is set to 180.
        float finalYRotation = seatYRotation + clampedRotation;

        // Only yaw is replaced; the body's current x and z angles are kept.
        bodyTransform.rotation = Quaternion.Euler(
            bodyTransform.eulerAngles.x,
            finalYRotation,
            bodyTransform.eulerAngles.z
        );
    }

    /// <summary>
    /// BeforeEnterSeat fires while CurrentSeat still holds the old seat. Passing the seat already
    /// held skips the leave step but fires both enter callbacks again.
    /// </summary>
    public void SetSitting(VXRLSitTrigger seat)
    {
        BeforeEnterSeat?.Invoke();

        // leave the other seat first
        if (CurrentSeat != null && CurrentSeat != seat)
        {
            LeaveSeat(CurrentSeat);
        }

        CurrentSeat = seat;
        // Set after LeaveSeat because LeaveSeat clears Sitting; the reverse order would leave the
        // flag false while seated.
        LocalPlayerManager.GetInstance.Sitting = true;

        OnEnterSeat?.Invoke();
    }

    /// <summary>
    /// Sitting is cleared on every call, even with null or a seat that isn't current. CurrentSeat,
    /// the height correction and OnExitSeat change only when the given seat is the current one, so
    /// exiting some other seat leaves the player seated.
    /// </summary>
    public void LeaveSeat(VXRLSitTrigger seat)
    {
        LocalPlayerManager.GetInstance.Sitting = false;

        // early exit
        if (seat == null)
            return;

        // not sitting anywhere
        if (CurrentSeat == null)
        {
            return;
        }
        
        // we exited the other seat
        if (CurrentSeat != seat)
            return;

        CurrentSeat = null;
        // A missing or destroyed avatar controller converts to false, and the height correction is
        // skipped.
        if (LocalPlayerManager.GetInstance.avatarController)
            LocalPlayerManager.GetInstance.avatarController.LerpToCorrectHeight();
        OnExitSeat?.Invoke();
    }

    public override void OnModuleExited()
    {
        base.OnModuleExited();
        // Passing CurrentSeat itself means the match check in LeaveSeat passes whenever the player
        // is seated.
        LeaveSeat(CurrentSeat);
    }
}
