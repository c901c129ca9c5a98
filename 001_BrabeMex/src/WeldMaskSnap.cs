using UnityEngine;
using UnityEngine.Events;


/// <summary>
/// Snaps the hood to fully open or fully closed once it is let go.
/// </summary>
public class WeldMaskSnap : MonoBehaviour
{
    //this manages the 2 positions that the welding mask can be in, and makes it so whenever the student lets go of the visor, it naturally sets itself to either position
    public UnityEvent onOpen, onClose;

    public Vector3 newPosition;
    public void Grab()
    {
        // Events fire only while the hood has a HingeJoint, that is, while it can be moved.
        if (GetComponent<HingeJoint>() != null)
        {
            onOpen.Invoke();
        }
    }

    public void Snap()
    {
        if (GetComponent<HingeJoint>() != null)
        {
            // The x angle is cast to int and mapped into -359..0; for example, 300 gives -60,
            // which counts as open.
            bool open = (((int)transform.localEulerAngles.x - 360) % -360) < -45;
            if (open)
            {
                transform.localPosition = open ? Vector3.up * 0.18275f + Vector3.forward * 0.18275f : Vector3.zero;
            }
            else
            {
                transform.localPosition = newPosition;
            }
            transform.localEulerAngles = open ? Vector3.right * -90 : Vector3.zero;
            // Only closing fires an event here; opening is reported from Grab.
            if (!open)
            {
                onClose.Invoke();
            }
        }
    }

    private void OnDisable()
    {
        transform.localPosition = Vector3.zero;
        transform.localEulerAngles = Vector3.zero;
    }
    private void OnEnable()
    {
        transform.localPosition = newPosition;
    }

}
