/*
 * Invokes onValid when a hand registers while both hands are held, or, in desktop mode without VR
 * with requireOneHandForDesktop set, when either hand is held.
 */
using UnityEngine;

public class OnTwoHandsGrab : MonoBehaviour
{
    public UnityEngine.Events.UnityEvent onValid;
    [SerializeField] bool requireOneHandForDesktop;

    bool isDesktopNoVR;
    bool handOne;
    bool handTwo;

    public void SetDesktopNoVR(bool value)
    {
        isDesktopNoVR = value;
    }

    public void RegisterHandOne()
    {
        handOne = true;
        CheckValid();
    }

    public void UnregisterHandOne()
    {
        // Releasing a hand only clears its flag; nothing fires until the next registration.
        handOne = false;
    }

    public void RegisterHandTwo()
    {
        handTwo = true;
        CheckValid();
    }

    public void UnregisterHandTwo()
    {
        handTwo = false;
    }

    void CheckValid()
    {
        if (isDesktopNoVR && requireOneHandForDesktop)
        {
            if(handOne || handTwo)
                onValid?.Invoke();
        }
        else
        {
            if (handOne && handTwo)
                onValid?.Invoke();
        }
    }
}
