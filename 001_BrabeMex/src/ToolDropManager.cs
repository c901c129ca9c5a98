/*
 * Each frame mirrors what each hand's LockToHand reports in currentGrabbed, and releases both
 * hands when they report the same object. Dropping a hand stops its coroutines and clears
 * isHolding and currentGrabbed, which ends its tracking loop. DropFromHand releases whichever hand
 * holds an object whose name equals the socket's tag.
 */
using UnityEngine;

public class ToolDropManager : MonoBehaviour
{
    public GameObject rightHand;
    public GameObject leftHand;

    GameObject rightIsHoldingThis;
    GameObject leftIsHoldingThis;

    LockToHand right;
    LockToHand left;

    void Start()
    {
        right = rightHand.GetComponent<LockToHand>();
        left = leftHand.GetComponent<LockToHand>();   
    }

    // Update is called once per frame
    void Update()
    {
        if (right.currentGrabbed != null)
        {
            rightIsHoldingThis = right.currentGrabbed;
        }
        else{rightIsHoldingThis = null;}

        if (left.currentGrabbed != null)
        {
            leftIsHoldingThis = left.currentGrabbed;
        }
        else{leftIsHoldingThis = null;}

        //When we pick up the same thing with both hands, both should drop it
        if (right.currentGrabbed == left.currentGrabbed)
        {
            // Two null references also compare equal, so these drops run on every frame neither
            // hand holds anything, clearing already-cleared state.
            DropLeft();
            DropRight();
        }
    }

    public void DropRight()
    {
        right.StopAllCoroutines();
        right.isHolding = false;
        right.currentGrabbed = null;
    }

    public void DropLeft()
    {
        left.StopAllCoroutines();
        left.isHolding = false;
        left.currentGrabbed = null;
    }

    public void StartCheckingForSwapFromRight()
    {

    }

    /// <summary>
    /// Example: a socket tagged "Scalpel" releases a hand whose held object is named "Scalpel".
    /// </summary>
    public void DropFromHand(GameObject socket)
    {
        if (leftIsHoldingThis != null)
        {
            if (leftIsHoldingThis.name == socket.tag)
            {
                DropLeft();
            }
        }

        if (rightIsHoldingThis != null)
        {
            if (rightIsHoldingThis.name == socket.tag)
            {
                DropRight();
            }
        }
    }
}
