/*
 * Lets a hand drag a pull point away from its rest position and reports the pull as a 0 to 1
 * fraction of maxDistance. StartPull begins only when CanPull has enabled grabbing. While a pull
 * is active, Update moves the point to the hand and raises pullEvent every frame. EndPull reports
 * the final amount and snaps the point back to rest.
 */
using Autohand;
using UnityEngine;
using UnityEngine.Events;

public class PullInteraction_AH : MonoBehaviour
{
    public Transform pullTransform;

    public UnityEvent enteredGrabTrigger;
    public UnityEvent exitedGrabTrigger;
    public UnityEvent startedGrabEvent;
    public UnityEvent<float> endedGrabEvent;

    public UnityEvent<float> pullEvent;

    public float maxDistance = 0.5f;

    Vector3 _initGrabPos;
    bool _canGrab;
    bool _isGrabbing;

    public HandTriggerAreaEvents bowStringEvents;

    Transform grabberTransform;

    [SerializeField] Grabbable baseGrabbable;

    private void Start()
    {
        _initGrabPos = pullTransform.localPosition;

        _canGrab = false;
        _isGrabbing = false;
    }

    private void Update()
    {
        if (_isGrabbing && grabberTransform)
        {
            pullTransform.position = grabberTransform.position;

            pullEvent?.Invoke(CalculatePullAmount());
        }
    }

    public void SetStringHand(Hand hand, Grabbable grabbable)
    {
        // The string-side trigger area is set to the opposite hand from the one holding the
        // grabbable.
        if (hand.left)
        {
            bowStringEvents.handType = HandType.right;
        }

        if (!hand.left)
        {
            bowStringEvents.handType = HandType.left;
        }
    }

    public void CanPull(bool toggle)
    {
        _canGrab = toggle;
    }


    public void StartPull(Hand hand)
    {
        // The hand transform is stored even when the pull is refused below.
        grabberTransform = hand.handFollow.transform;

        if (_isGrabbing || !_canGrab)
            return;
        _isGrabbing = true;

        startedGrabEvent?.Invoke();
    }

    public void EndPull()
    {
        if (!_isGrabbing)
            return;
        _isGrabbing = false;

        endedGrabEvent?.Invoke(CalculatePullAmount());

        pullTransform.localPosition = _initGrabPos;
        grabberTransform = null;
    }

    private float CalculatePullAmount()
    {
        // Example: with maxDistance 0.5, a point 0.25 from its rest local position gives 0.5, and
        // anything beyond 0.5 clamps to 1.
        return Mathf.Clamp(Vector3.Distance(_initGrabPos, pullTransform.localPosition) / maxDistance, 0, 1);
    }
}
