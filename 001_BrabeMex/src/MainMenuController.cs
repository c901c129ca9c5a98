/*
 * Toggles a menu with a controller button on either hand and keeps it placed relative to the
 * player. Each Update reads both hands from the PlayerPoseProvider on this object and opens or
 * closes the menu on a fresh press. It then positions the menu: HAND and HEAD modes move it every
 * frame, while HOVER places it once in front of the head when it opens. The menu starts hidden.
 */
using Autohand.Demo;
using Photon.Pun;
using Photon.Pun.UtilityScripts;
using TMPro;
using UnityEngine;

public class MainMenuController : MonoBehaviour
{
    [SerializeField] private GameObject menu;
    [SerializeField] private HandEnum followHand;
    [SerializeField] private Vector3 handFollowOffset;
    [SerializeField] private Vector3 headFollowOffset;
    [SerializeField] private Vector3 hoverOffset;
    [SerializeField] private CommonButton button;
    [SerializeField] private TextMeshProUGUI username;    
    
    [SerializeField] private FollowMode mode = FollowMode.HOVER;
    
    private PlayerPoseProvider _pose;
    private bool _rightPressed;

    private void Start()
    {
        _pose = GetComponent<PlayerPoseProvider>();
        SetVisible(false);

        if (username)
        {
            username.text = PhotonNetwork.NickName;
        }
    }
    
    private bool _leftPressed;
    private bool _lastPressed;
    /// <summary>
    /// Multiplying a direction by (1, 0, 1) drops its vertical part, so the menu only turns around
    /// the world up axis.
    /// </summary>
    private readonly Vector3 _flatten = new(1, 0, 1);
    
    private void Update()
    {
        // A hand counts as pressed only when its controller link has at least one device; a
        // missing controller reads as not pressed.
        _rightPressed = _pose.RightHandControllerLink.Devices().Count > 0 && _pose.RightHandControllerLink.ButtonPressed(button);
        _leftPressed = _pose.LeftHandControllerLink.Devices().Count > 0 && _pose.LeftHandControllerLink.ButtonPressed(button);

        // _lastPressed makes this a rising-edge check: holding the button toggles once, and the
        // toggle re-arms only after both buttons are released.
        if (_lastPressed is false && (_rightPressed || _leftPressed))
        {
            _lastPressed = true;
            if (menu.activeSelf)
            {
                menu.SetActive(false);
                return;
            }
            else
            {
                menu.SetActive(true);
                if (mode == FollowMode.HOVER)
                {
                    var dir = _pose.Head.forward;
                    // hoverOffset is turned by the head's rotation before being added to the head
                    // position.
                    menu.transform.position = _pose.Head.position + _pose.Head.TransformDirection(hoverOffset);

                    dir.Scale(_flatten); 
                    menu.transform.rotation = Quaternion.LookRotation(dir, Vector3.up);
                }
            }
        }

        if (_lastPressed && !_rightPressed && !_leftPressed)
        {
            _lastPressed = false;
        }

        switch (mode)
        {
            case FollowMode.HAND:
                var hand = (followHand == HandEnum.RIGHT) ? _pose.RightHand : _pose.LeftHand;

                // The menu faces along the hand's flattened downward axis, and handFollowOffset is
                // rotated by that facing before it is added to the hand position.
                var handDir = -hand.up;
                handDir.Scale(_flatten);
                
                var targetRot = Quaternion.LookRotation(handDir, Vector3.up);
                var handOffset = targetRot * handFollowOffset;
                var targetPos = (followHand == HandEnum.RIGHT ? _pose.RightHand.position : _pose.LeftHand.position) + handOffset;

                menu.transform.position = targetPos;
                menu.transform.rotation = targetRot;
                break;
            case FollowMode.HEAD:
                var headDir = _pose.Head.forward;
                // The menu sits one unit along the head's forward direction plus the rotated
                // offset. For example, a head at (0, 1.6, 0) facing +z with a zero offset gives
                // (0, 1.6, 1).
                var offsetPos = headDir + _pose.Head.TransformDirection(headFollowOffset) + _pose.Head.position;

                var rot = Quaternion.LookRotation(headDir, Vector3.up);
                
                menu.transform.position = offsetPos;
                menu.transform.rotation = rot;
                break;
            case FollowMode.HOVER:                
                break;
            default:
                throw new System.ArgumentOutOfRangeException();
        }
    }

    public void SetVisible(bool v)
    {
        menu.SetActive(v);
    }
}
