/*
 * Puts the glove on when its required Grabbable is grabbed by the hand whose left flag matches:
 * the hand is recorded, the visual is hidden and onWear fires. A grab by the other hand goes to
 * Deny. Remove clears the hand, shows the visual and fires onRemove.
 */
using Autohand;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Grabbable))]
public class WearableGlove : MonoBehaviour
{
    [SerializeField] 
    private GameObject visual;
    
    public UnityEvent onWear;
    
    public UnityEvent onRemove;

    [ShowNonSerializedField] 
    private Hand currentHand;

    [SerializeField] 
    private bool left;
    
    private Grabbable grabbable;
    
    private void Awake()
    {
        grabbable = GetComponent<Grabbable>();
        
        grabbable.onGrab.AddListener(Grab);
    }

    public void Grab(Hand hand, Grabbable grabbable)
    {
        if (hand.left == left)
        {
            Wear(hand);
        }
        else
        {
            Deny();
        }
    }

    private void Wear(Hand hand)
    {
        currentHand = hand;
        visual.SetActive(false);
        onWear?.Invoke();
    }

    public void Remove()
    {
        currentHand = null;
        visual.SetActive(true);
        onRemove?.Invoke();
    }
    
    private void Deny()
    {
        
    }
}
