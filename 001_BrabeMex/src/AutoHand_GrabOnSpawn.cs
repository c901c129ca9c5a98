/*
 * Makes a spawned grabbable jump into a chosen player hand and can return it to the position it
 * had when enabled. One of the SetHand methods picks the hand, and ForcePlayerGrab asks that hand
 * to grab ThisGrabbable. OnEnable can grab first and then records the position that
 * SendBackOffscreen returns to.
 */
using Autohand;
using UnityEngine;

public class AutoHand_GrabOnSpawn : MonoBehaviour
{
    private Hand CurrentHand;
    public Grabbable ThisGrabbable;
    public bool ForceOnEnable = true;

    private Vector3 OffscreenPoint;

    public void SetHand_L()
    {
        CurrentHand = LocalPlayerManager.GetInstance.LeftHand.Hand;
    }

    public void SetHand_R()
    {
        CurrentHand = LocalPlayerManager.GetInstance.RightHand.Hand;
    }

    public void SetHand(Hand SetHand)
    {
        CurrentHand = SetHand;
    }

    public void ForcePlayerGrab()
    {
        if (!ThisGrabbable)
        {
            Debug.LogError("ERROR: NO GRABBABLE");
            return;
        }

        // CurrentHand must already be set by a SetHand method, because it is used here without a
        // null check.
        CurrentHand.TryGrab(ThisGrabbable);
    }

    public void SendBackOffscreen()
    {
        transform.position = OffscreenPoint;
    }

    private void OnEnable()
    {
        if (ForceOnEnable)
            ForcePlayerGrab();
        OffscreenPoint = transform.position;
    }

    private void Update()
    {
    }
}
