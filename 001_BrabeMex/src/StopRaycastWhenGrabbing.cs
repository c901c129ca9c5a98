using Autohand;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Interactors;

/// <summary>
/// When the player is grabbing something the Raycast visuals should stop since
/// it's confusing and doesn't make sense.
/// </summary>
public class StopRaycastWhenGrabbing : MonoBehaviour
{
    [SerializeField]
    private HandType handType;

    [SerializeField]
    private XRRayInteractor[] interactors;

    private Hand _hand;
    /// <summary>
    /// Resolved lazily because the local player may not exist yet; the getter keeps retrying while
    /// the hand is null.
    /// </summary>
    private Hand Hand
    {
        get
        {
            // try to set hand
            if (_hand == null && LocalPlayerManager.GetInstance != null)
            {
                if (handType == HandType.left)
                    _hand = LocalPlayerManager.GetInstance.LeftHand.Hand;
                else if (handType == HandType.right)
                    _hand = LocalPlayerManager.GetInstance.RightHand.Hand;
            }
            
            return _hand;
        }
    }

    private void Update()
    {
        bool shouldDisable = Hand != null && Hand.IsHolding();

        foreach (var interactor in interactors)
        {
            // SetActive is called only when the state must change, not on every frame.
            if (interactor.gameObject.activeSelf == shouldDisable)
            {
                interactor.gameObject.SetActive(!shouldDisable);
            }
        }
    }
}
