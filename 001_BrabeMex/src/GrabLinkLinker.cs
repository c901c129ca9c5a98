using Autohand;
using Autohand.Demo;
using UnityEngine;

/// <summary>
/// There for the purpose of linking ControllerLinks for grabbables with setting booleans and whatnot.
/// Autohand.Link is typically in the deactivated gameobject in the hand prefab.
/// </summary>
/// <remarks>
/// Either attached to the end of the grabbable, or directly on it.
/// </remarks>
public class GrabLinkLinker : MonoBehaviour
{
    [SerializeField]
    private XRHandPointGrabLink link; //Could make it so that it links hands, but that's too extra work man, cmon

    [SerializeField]
    private HandDistanceGrabber distanceGrabber;

    [SerializeField]
    private HandType handType;

    private void Awake()
    {
        // Runs again in Start and every frame because the local player's hands may not exist yet
        // in Awake.
        Update();
    }

    private void Start()
    {
        Update();
    }

    private void Update()
    {
        //Links
        if(link && (!link.link)) //Not using null propogation for pain.
        {
            if (handType == HandType.left)
            {
                link.link = LocalPlayerManager.GetInstance.LeftHand.ControllerLink;
            }
            else
            {                
                link.link = LocalPlayerManager.GetInstance.RightHand.ControllerLink;
            }
        }
        //DistGrabs
        if(distanceGrabber)
        {
            // Both hands are reassigned if either one is missing. The hand matching handType
            // becomes primary.
            if (!distanceGrabber.primaryHand || !distanceGrabber.secondaryHand)
            {
                if (handType == HandType.left)
                {
                    distanceGrabber.primaryHand = LocalPlayerManager.GetInstance.LeftHand.Hand;
                    distanceGrabber.secondaryHand = LocalPlayerManager.GetInstance.RightHand.Hand;
                }
                else
                {
                    distanceGrabber.primaryHand = LocalPlayerManager.GetInstance.RightHand.Hand;
                    distanceGrabber.secondaryHand = LocalPlayerManager.GetInstance.LeftHand.Hand;
                }
            }
        }
    }
}
