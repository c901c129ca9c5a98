/*
 * Wraps an Autohand hand together with the components and XR node used with it, all resolved once
 * in the constructor and not reassigned afterward. Left or right comes from the hand's left flag.
 * Both distance-grab links are searched in children, including inactive ones.
 */
using Autohand;
using Autohand.Demo;
using UnityEngine.XR;

public class VXRLHand
{
    public VXRLHand(Hand hand)
    {
        Hand = hand;
        ControllerLink = hand.GetComponent<XRHandControllerLink>();
        AHHandType = hand.left ? HandType.left : HandType.right;
        XRNode = hand.left ? XRNode.LeftHand : XRNode.RightHand;
        AudioSources = hand.GetComponent<HandAudioSources>();
        ShortFormDistanceGrabLink = hand.GetComponentInChildren<XRHandPointGrabLinkModified>(true);
        CreatorSpaceDistanceGrabLink = hand.GetComponentInChildren<CreatorSpace.DistanceGrab>(true);
    }

    public Hand Hand { get; private set; }
    public XRHandControllerLink ControllerLink { get; private set; }
    public HandType AHHandType { get; private set; }
    public XRNode XRNode { get; private set; }
    public HandAudioSources AudioSources { get; private set; }
    public XRHandPointGrabLinkModified ShortFormDistanceGrabLink { get; private set; }
    public CreatorSpace.DistanceGrab CreatorSpaceDistanceGrabLink { get; private set; }
}
