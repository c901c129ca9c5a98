/*
 * Puts the configured text on a ring's label and, if the ring is marked as a trap, reacts when it
 * is grabbed. It collects the Hands under the grabbing hand's parent and makes each release
 * anything it holds other than this ring. It then fires TrapEvent and destroys the ring's
 * GameObject.
 */
using UnityEngine;
using Autohand;
using UnityEngine.Events;
using TMPro;

public class ClimbingRingTrap : MonoBehaviour
{
    public bool IsTrap = false;
    public UnityEvent TrapEvent;
    [SerializeField]private Grabbable GrabbableComponent;
    [SerializeField] private TextMeshPro Label;
    [SerializeField] private string LabelText;
    private void OnEnable()
    {
        GrabbableComponent.onGrab.AddListener(GrabbedEvent);
        Label.text = LabelText;
    }

    private void GrabbedEvent(Hand arg0, Grabbable arg1)
    {
        if (IsTrap)
        {
            var handHoldingThis = arg1.lastHeldBy;
            var list = arg0.transform.parent.GetComponentsInChildren<Hand>();
            foreach(Hand potential in list)
            {
                var held = potential.GetHeldGrabbable();
                // The ring itself is skipped, so only the other holds are dropped before the ring
                // is destroyed.
                if (held != null && held != GrabbableComponent)
                {
                    held.HandsRelease();
                }
            }
            
            TrapEvent.Invoke();
            Destroy(gameObject);
        }
    }


}
