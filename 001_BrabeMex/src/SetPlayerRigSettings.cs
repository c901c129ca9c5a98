/*
 * Snapshots the local player's movement, step, height, collision and teleporter settings once the
 * local player manager and its player rig exist. It offers one setter per setting, each writing
 * straight to the live rig or teleporter, and ResetAll restores the snapshot. A coroutine started
 * from Awake takes the snapshot, so until it finishes every initial field keeps its default (0,
 * false or Vector2.zero), and a ResetAll call in that window writes those defaults back. Setters
 * do no range or ordering checks and never touch the snapshot, so ResetAll returns to the values
 * read at startup, not to the last values set.
 */
using UnityEngine;
using Photon.Pun;
using System.Collections;

public class SetPlayerRigSettings : MonoBehaviour
{
    #region Initial Values
    /// <summary>
    /// Snapshot fields are written once in Initialize and read only by ResetAll; each one matches
    /// one setter below.
    /// </summary>
    private float initialSpeed;
    private float initialAcceleration;
    private float initialSnapTurnAngle;
    private float initialSmoothTurnSpeed;
    private float initialMaxStepHeight;
    private float initialMaxStepAngle;
    private bool initialBodyFollowsHead;
    private float initialMaxHeadDistance;
    private bool initialUseSmoothStep;
    private float initialStepSmoothSpeed;
    private bool initialShowHeight;
    private float initialHeightSmoothSpeed;
    private float initialHeightOffset;
    private bool initialCrouching;
    private float initialCrouchHeight;
    private bool initialAutoAdjustColliderHeight;
    private Vector2 initialMinMaxHeight;
    private bool initialUseHeadCollision;
    private float initialHeadRadius;
    private bool initialUseGrounding;
    private float initialDistanceMultiplier;
    private float initialCurveStrength;
    private float initialAntiGravMultiplier;
    #endregion

    private void Awake()
    {
        // Awake starts the coroutine but does not wait for it, so other components can call
        // setters or ResetAll before the snapshot exists.
        StartCoroutine(Initialize());
    }

    private IEnumerator Initialize()
    {
        // The two waits are separate so the second condition dereferences the instance only after
        // it is known to be non-null. Both poll once per frame until true.
        yield return new WaitUntil(() => LocalPlayerManager.GetInstance != null);
        yield return new WaitUntil(() => LocalPlayerManager.GetInstance.aHPlayer != null);

        // Store all initial values
        initialSpeed = LocalPlayerManager.GetInstance.aHPlayer.maxMoveSpeed;
        initialAcceleration = LocalPlayerManager.GetInstance.aHPlayer.moveAcceleration;
        initialSnapTurnAngle = LocalPlayerManager.GetInstance.aHPlayer.snapTurnAngle;
        initialSmoothTurnSpeed = LocalPlayerManager.GetInstance.aHPlayer.smoothTurnSpeed;
        initialMaxStepHeight = LocalPlayerManager.GetInstance.aHPlayer.maxStepHeight;
        initialMaxStepAngle = LocalPlayerManager.GetInstance.aHPlayer.maxStepAngle;
        initialBodyFollowsHead = LocalPlayerManager.GetInstance.aHPlayer.bodyFollowsHead;
        initialMaxHeadDistance = LocalPlayerManager.GetInstance.aHPlayer.maxHeadDistance;
        initialUseSmoothStep = LocalPlayerManager.GetInstance.aHPlayer.useSmoothStep;
        initialStepSmoothSpeed = LocalPlayerManager.GetInstance.aHPlayer.stepSmoothSpeed;
        initialShowHeight = LocalPlayerManager.GetInstance.aHPlayer.showHeight;
        initialHeightSmoothSpeed = LocalPlayerManager.GetInstance.aHPlayer.heightSmoothSpeed;
        initialHeightOffset = LocalPlayerManager.GetInstance.aHPlayer.heightOffset;
        initialCrouching = LocalPlayerManager.GetInstance.aHPlayer.crouching;
        initialCrouchHeight = LocalPlayerManager.GetInstance.aHPlayer.crouchHeight;
        initialAutoAdjustColliderHeight = LocalPlayerManager.GetInstance.aHPlayer.autoAdjustColliderHeight;
        // Vector2 is a struct, so this stores a copy; later SetMinMaxHeight calls replace the
        // rig's value without changing the snapshot.
        initialMinMaxHeight = LocalPlayerManager.GetInstance.aHPlayer.minMaxHeight;
        initialUseHeadCollision = LocalPlayerManager.GetInstance.aHPlayer.useHeadCollision;
        initialHeadRadius = LocalPlayerManager.GetInstance.aHPlayer.headRadius;
        initialUseGrounding = LocalPlayerManager.GetInstance.aHPlayer.useGrounding;
        // The last three values come from the teleporter rather than the player rig. The setters
        // and ResetAll use the same split.
        initialDistanceMultiplier = LocalPlayerManager.GetInstance.MovementTeleporter.distanceMultiplier;
        initialCurveStrength = LocalPlayerManager.GetInstance.MovementTeleporter.curveStrength;
        initialAntiGravMultiplier = LocalPlayerManager.GetInstance.MovementTeleporter.antiGravDistanceMultiplier;
    }

    #region Setters
    /// <summary>
    /// Each setter writes its value to the live component at once, with no clamping. It relies on
    /// the local player manager and its rig already existing.
    /// </summary>
    public void SetSpeed(float speed)
    {
        LocalPlayerManager.GetInstance.aHPlayer.maxMoveSpeed = speed;
    }

    public void SetAcceleration(float acceleration)
    {
        LocalPlayerManager.GetInstance.aHPlayer.moveAcceleration = acceleration;
    }

    public void SetSnapTurnAngle(float angle)
    {
        LocalPlayerManager.GetInstance.aHPlayer.snapTurnAngle = angle;
    }

    public void SetSmoothTurnSpeed(float speed)
    {
        LocalPlayerManager.GetInstance.aHPlayer.smoothTurnSpeed = speed;
    }

    public void SetMaxStepHeight(float height)
    {
        LocalPlayerManager.GetInstance.aHPlayer.maxStepHeight = height;
    }

    public void SetMaxStepAngle(float angle)
    {
        LocalPlayerManager.GetInstance.aHPlayer.maxStepAngle = angle;
    }

    public void SetBodyFollowsHead(bool follows)
    {
        LocalPlayerManager.GetInstance.aHPlayer.bodyFollowsHead = follows;
    }

    public void SetMaxHeadDistance(float distance)
    {
        LocalPlayerManager.GetInstance.aHPlayer.maxHeadDistance = distance;
    }

    public void SetUseSmoothStep(bool use)
    {
        LocalPlayerManager.GetInstance.aHPlayer.useSmoothStep = use;
    }

    public void SetStepSmoothSpeed(float speed)
    {
        LocalPlayerManager.GetInstance.aHPlayer.stepSmoothSpeed = speed;
    }

    public void SetShowHeight(bool show)
    {
        LocalPlayerManager.GetInstance.aHPlayer.showHeight = show;
    }

    public void SetHeightSmoothSpeed(float speed)
    {
        LocalPlayerManager.GetInstance.aHPlayer.heightSmoothSpeed = speed;
    }

    public void SetHeightOffset(float offset)
    {
        LocalPlayerManager.GetInstance.aHPlayer.heightOffset = offset;
    }

    /// <summary>
    /// Sets the rig's crouching flag directly; ResetAll later returns it to its startup value.
    /// </summary>
    public void SetCrouching(bool crouching)
    {
        LocalPlayerManager.GetInstance.aHPlayer.crouching = crouching;
    }

    public void SetCrouchHeight(float height)
    {
        LocalPlayerManager.GetInstance.aHPlayer.crouchHeight = height;
    }

    public void SetAutoAdjustColliderHeight(bool auto)
    {
        LocalPlayerManager.GetInstance.aHPlayer.autoAdjustColliderHeight = auto;
    }

    /// <summary>
    /// Packs the pair as x = min, y = max, so SetMinMaxHeight(1.2f, 2.0f) stores (1.2, 2.0). The
    /// order is not checked, so swapped arguments are stored swapped.
    /// </summary>
    public void SetMinMaxHeight(float min, float max)
    {
        LocalPlayerManager.GetInstance.aHPlayer.minMaxHeight = new Vector2(min, max);
    }

    public void SetUseHeadCollision(bool use)
    {
        LocalPlayerManager.GetInstance.aHPlayer.useHeadCollision = use;
    }

    public void SetHeadRadius(float radius)
    {
        LocalPlayerManager.GetInstance.aHPlayer.headRadius = radius;
    }

    public void SetUseGrounding(bool use)
    {
        LocalPlayerManager.GetInstance.aHPlayer.useGrounding = use;
    }

    /// <summary>
    /// Teleporter setters target MovementTeleporter on the local player manager, not the player
    /// rig.
    /// </summary>
    public void SetDistanceMultiplier(float multiplier)
    {
        LocalPlayerManager.GetInstance.MovementTeleporter.distanceMultiplier = multiplier;
    }

    public void SetCurveStrength(float strength)
    {
        LocalPlayerManager.GetInstance.MovementTeleporter.curveStrength = strength;
    }

    /// <summary>
    /// Sets the teleporter's antiGravDistanceMultiplier; the setter's name leaves out the Distance
    /// part of the field name.
    /// </summary>
    public void SetAntiGravMultiplier(float multiplier)
    {
        LocalPlayerManager.GetInstance.MovementTeleporter.antiGravDistanceMultiplier = multiplier;
    }
    #endregion

    /// <summary>
    /// Writes all 23 snapshot values back in one pass, overwriting any change made after
    /// Initialize, whether by these setters or by other code.
    /// </summary>
    public void ResetAll()
    {
        LocalPlayerManager.GetInstance.aHPlayer.maxMoveSpeed = initialSpeed;
        LocalPlayerManager.GetInstance.aHPlayer.moveAcceleration = initialAcceleration;
        LocalPlayerManager.GetInstance.aHPlayer.snapTurnAngle = initialSnapTurnAngle;
        LocalPlayerManager.GetInstance.aHPlayer.smoothTurnSpeed = initialSmoothTurnSpeed;
        LocalPlayerManager.GetInstance.aHPlayer.maxStepHeight = initialMaxStepHeight;
        LocalPlayerManager.GetInstance.aHPlayer.maxStepAngle = initialMaxStepAngle;
        LocalPlayerManager.GetInstance.aHPlayer.bodyFollowsHead = initialBodyFollowsHead;
        LocalPlayerManager.GetInstance.aHPlayer.maxHeadDistance = initialMaxHeadDistance;
        LocalPlayerManager.GetInstance.aHPlayer.useSmoothStep = initialUseSmoothStep;
        LocalPlayerManager.GetInstance.aHPlayer.stepSmoothSpeed = initialStepSmoothSpeed;
        LocalPlayerManager.GetInstance.aHPlayer.showHeight = initialShowHeight;
        LocalPlayerManager.GetInstance.aHPlayer.heightSmoothSpeed = initialHeightSmoothSpeed;
        LocalPlayerManager.GetInstance.aHPlayer.heightOffset = initialHeightOffset;
        LocalPlayerManager.GetInstance.aHPlayer.crouching = initialCrouching;
        LocalPlayerManager.GetInstance.aHPlayer.crouchHeight = initialCrouchHeight;
        LocalPlayerManager.GetInstance.aHPlayer.autoAdjustColliderHeight = initialAutoAdjustColliderHeight;
        // Restores the Vector2 copy captured at startup as a whole, so both height bounds revert
        // together.
        LocalPlayerManager.GetInstance.aHPlayer.minMaxHeight = initialMinMaxHeight;
        LocalPlayerManager.GetInstance.aHPlayer.useHeadCollision = initialUseHeadCollision;
        LocalPlayerManager.GetInstance.aHPlayer.headRadius = initialHeadRadius;
        LocalPlayerManager.GetInstance.aHPlayer.useGrounding = initialUseGrounding;
        LocalPlayerManager.GetInstance.MovementTeleporter.distanceMultiplier = initialDistanceMultiplier;
        LocalPlayerManager.GetInstance.MovementTeleporter.curveStrength = initialCurveStrength;
        LocalPlayerManager.GetInstance.MovementTeleporter.antiGravDistanceMultiplier = initialAntiGravMultiplier;
    }
}
