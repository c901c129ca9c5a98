/*
 * Scrolls a grid's content vertically by following hand motion inside this object's trigger.
 * Trigger enter and exit record which of the pose provider's hands has its rigidbody inside. Each
 * Update measures each inside hand's vertical movement in viewport-local space since the previous
 * frame. A hand counts only while it holds the desired pose and has been inside for more than five
 * frames, and two counting hands are averaged. The content is shifted by that amount and clamped
 * to the grid's height.
 */
using UnityEngine;
using UnityEngine.UI;

public class TriggerScroll : MonoBehaviour
{
    [SerializeField] private HandPose desiredScrollHandPose;
    [SerializeField] private PlayerPoseProvider pointer;
    [SerializeField] private Transform content;
    [SerializeField] private RectTransform viewPort;
    [SerializeField] private GridLayoutGroup grid;
    
    [SerializeField] private TMPro.TextMeshProUGUI debugText;

    /// <summary>
    /// Null means there is no previous sample, so the first frame after a hand enters yields a zero
    /// delta instead of a jump from a stale position.
    /// </summary>
    private Vector3? _oldPosLeft = null;
    private Vector3? _oldPosRight = null;
    
    private Vector3 _handPosLeft;
    private Vector3 _handPosRight;

    private float _leftDelta;
    private float _rightDelta;

    private bool _leftIn;
    private bool _rightIn;

    private bool _canUseLeft;
    private bool _canUseRight;

    private int _leftTicks;
    private int _rightTicks;

    private void OnTriggerEnter(Collider other)
    {
        var rb = other.attachedRigidbody;
        if (!rb) return;

        var t = rb.transform;

        if (t == pointer.LeftHand)
        {
            _leftIn = true;
        }
        if (t == pointer.RightHand)
        {
            _rightIn = true;
        }
    }
    
    private void OnTriggerExit(Collider other)
    {
        var rb = other.attachedRigidbody;
        if (!rb) return;

        var t = rb.transform;

        if (t == pointer.LeftHand)
        {
            _leftIn = false;
        }

        if (t == pointer.RightHand)
        {
            _rightIn = false;
        }
        
        if (!_leftIn)
            _oldPosLeft = null;
        if (!_rightIn)
            _oldPosRight = null;
    }

    private void Update()
    {
        if (_leftIn)
        {
            _leftTicks++;
            _handPosLeft = viewPort.InverseTransformPoint(pointer.LeftHand.position);
            _leftDelta = _oldPosLeft == null ? 0 : _handPosLeft.y - _oldPosLeft.Value.y;
            _oldPosLeft = _handPosLeft;
        }
        else
            _leftTicks = 0;
        if (_rightIn)
        {
            _rightTicks++;
            _handPosRight = viewPort.InverseTransformPoint(pointer.RightHand.position);
            _rightDelta = _oldPosRight == null ? 0 : _handPosRight.y - _oldPosRight.Value.y;
            _oldPosRight = _handPosRight;
        }
        else
            _rightTicks = 0;

        // Ticks reset to zero whenever the hand is outside, so a delta left over from an earlier
        // visit is never used.
        _canUseLeft = pointer.IsHandInPose(pointer.LeftHandAutoHand, desiredScrollHandPose) && _leftTicks > 5;
        _canUseRight = pointer.IsHandInPose(pointer.RightHandAutoHand, desiredScrollHandPose) && _rightTicks > 5;

        if (debugText)
        {
            debugText.text = $"Left: {_leftDelta}\nRight: {_rightDelta}"; 
        }
        
        var deltaY = _canUseRight && _canUseLeft ? 
            (_rightDelta + _leftDelta) / 2 :  _canUseRight ? 
                _rightDelta : _canUseLeft ? _leftDelta : 0;
        var newPoint = viewPort.InverseTransformPoint(content.position) + new Vector3(0, deltaY, 0);
        
        var padding = grid.spacing.y * 2;        
        // For example, cellSize.y 100 and spacing.y 10 give padding 20, so three children allow
        // 120 * 3 - 20 = 340 units of travel.
        var maxY = (((grid.cellSize.y + padding) * grid.transform.childCount) - padding);
        newPoint.y = Mathf.Clamp(newPoint.y, 0, maxY);

        content.position = viewPort.TransformPoint(newPoint);        
    }   
}
