/*
 * Drives an Animator's movement parameters from an AI agent's speed and keeps them matched across
 * clients over Photon. The owning client turns the WanderingAI speed into a normalized value in
 * each LateUpdate, and other clients receive that value through OnPhotonSerializeView. Both paths
 * move the old value into prevSpeed before writing currSpeed, and LateUpdate writes to the
 * animator only when the two values differ.
 */
using System;
using Photon.Pun;
using UnityEngine;

public class AI_Animation_Linker : MonoBehaviourPun, IPunObservable
{
    public Animator Anim;

    public string MovingSpeedField = "MoveSpeed";
    public string SpeedMultiplier = "SpeedModifier";

    [Header("What is considered maximum running speed?")]
    [SerializeField]
    private float MaxSpeed = 8f;

    [Header("Animation speed is multiplied by:")]
    [SerializeField]
    private float SpeedModifier = 1f;

    public float prevSpeed;
    public float currSpeed;

    private WanderingAI AIComponent => GetComponent<WanderingAI>();

    private void LateUpdate()
    {
        if (!Anim)
        {
            Debug.LogError("You need to set an animation, fool!");
            return;
        }

        if (photonView.IsMine)
        {
            // The speed is normalized against MaxSpeed: a CurrentSpeed of 4 with MaxSpeed 8 gives
            // 0.5.
            var normalized = AIComponent.CurrentSpeed / MaxSpeed;
            if (Math.Abs(currSpeed - normalized) > Mathf.Epsilon)
            {
                prevSpeed = currSpeed;
                currSpeed = normalized;
            }
        }

        if (Math.Abs(currSpeed - prevSpeed) < Mathf.Epsilon)
        {
            return;
        }

        // With currSpeed 0.5 and SpeedModifier 1.5, the multiplier parameter becomes 0.75.
        var computedAnimSpeed = currSpeed * SpeedModifier;
        Anim.SetFloat(MovingSpeedField, currSpeed);
        Anim.SetFloat(SpeedMultiplier, computedAnimSpeed);
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {
            // We own this player: send the others our data
            stream.SendNext(currSpeed);
        }
        else
        {
            prevSpeed = currSpeed;
            currSpeed = (float)stream.ReceiveNext();
        }
    }
}
