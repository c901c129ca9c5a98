using System.Collections;
using System.Collections.Generic;
using Autohand;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BrabeMex.Misc;
using NaughtyAttributes;
using UnityEngine.Assertions;

/// <summary>
/// Provides methods required for buttons pressed in the
/// physical world to activate in-game buttons.
/// Checks for button presses using a collision system
/// </summary>
[RequireComponent(typeof(Canvas))]
public class PhysicalButtonPress : MonoBehaviour
{
    public bool debugMode;
    
    [Header("Hand")]
    [SerializeField] private HandType acceptedHand;

    [Header("Pose")]
    [SerializeField] private PlayerPoseProvider pointer;

    [SerializeField] private bool requireHandPoseTouch;
    [SerializeField, ShowIf("requireHandPoseTouch")] private HandPose requiredHandPose = HandPose.POINT;

    [Header("Effects")]
    [SerializeField] bool usesTouchCooldown = false;
    
    [SerializeField, ShowIf("usesTouchCooldown")]
    private float cooldownInSeconds;

    [SerializeField] private bool playHapticsOnSelect;
    [SerializeField] private bool playAudioOnSelect;

    [SerializeField, ShowIf("playAudioOnSelect")]
    private AudioClip selectSound;
    
    [SerializeField, ShowIf("playAudioOnSelect")] 
    private AudioSource audioSource;

    [Header("Cache")]
    [SerializeField] private bool recacheSelectablesOnSelect;
    
    // Debugging
    private Vector3 _localPoint;
    private Vector3 _globalPoint;

    // List of selectable objects in canvas
    private readonly List<Selectable> _selectables = new List<Selectable>();
    
    // Local properties provided by canvas object
    private RectTransform _canvasRectTransform;
    private readonly Vector3[] _corners = new Vector3[4];

    // Buttons
    private GameObject _fingerTip;
    private GameObject _lastTouched;
    private MenuSlider _selectedSlider;
    private MenuScrollbar _selectedScrollbar;

    // Main Hand (Accepted Input)
    private string _acceptedHandTag;
    
    // Cooldown system
    private WaitForSeconds _touchCooldownDelay;
    private bool _isOnCooldown = false;

    // Getters and setters
    public PlayerPoseProvider PoseProvider => pointer;

    /// <summary>
    /// HandPose.NULL signals that no pose is required.
    /// </summary>
    public HandPose RequiredHandPose => requireHandPoseTouch ? requiredHandPose : HandPose.NULL;
    // End

    public void ChangeAcceptedHand(HandType handType)
    {
        acceptedHand = handType;
        
        switch (acceptedHand)
        {
            case HandType.both:
                _acceptedHandTag = "hand";
                break;
            case HandType.left:
                _acceptedHandTag = "left_hand";
                break;
            case HandType.right:
                _acceptedHandTag = "right_hand";
                break;
            default:
                _acceptedHandTag = "none";
                break;
        }
    }

    /// <summary>
    /// Initializes script.
    /// </summary>
    private void Start()
    {
        // Must match ChangeAcceptedHand; an unlisted hand type gets the tag "none", which rejects
        // every hand.
        switch (acceptedHand)
        {
            case HandType.both:
                _acceptedHandTag = "hand";
                break;
            case HandType.left:
                _acceptedHandTag = "left_hand";
                break;
            case HandType.right:
                _acceptedHandTag = "right_hand";
                break;
            default:
                _acceptedHandTag = "none";
                break;
        }
        
        _canvasRectTransform = GetComponent<RectTransform>();

        CacheSelectables();

        // Pre-allocates the delay used for cooldown
        _touchCooldownDelay = new WaitForSeconds(cooldownInSeconds);
    }

    // Moves the selected slider or scrollbar along with the fingertip
    private void Update()
    {
        if (_selectedSlider == null && _selectedScrollbar == null)
        {
            return;
        }
        
        if (_selectedSlider)
        {
            float start = _selectedSlider.startPoint.localPosition.x;
            float end = _selectedSlider.endPoint.localPosition.x;
            var pos = _selectedSlider.transform.InverseTransformPoint(_fingerTip.transform.position);

            // The fraction is measured along local x between the slider's start and end points and
            // may run outside 0 to 1 when the fingertip passes an end.
            var value = (pos.x - start) / (end - start);
        
            // The fraction is clamped to 0 to 1 and mapped onto the slider's min to max range.
            _selectedSlider.slider.value = Mathf.Lerp(_selectedSlider.slider.minValue, _selectedSlider.slider.maxValue, value);
        }
        else if (_selectedScrollbar)
        {
            float start = _selectedScrollbar.startPoint.localPosition.y;
            float end = _selectedScrollbar.endPoint.localPosition.y;
            var pos = _selectedScrollbar.transform.InverseTransformPoint(_fingerTip.transform.position);

            var value = (pos.y - start) / (end - start);  

            // Inverted so the top of the scrollbar track gives value 1 and the bottom gives 0.
            _selectedScrollbar.scrollbar.value = (1 - Mathf.Abs(value));
        }
    }
    
    /// <summary>
    /// Called when an object enters this object's collider (button)
    /// </summary>
    /// <param name="collision">Collision object that occurred</param>
    public void OnCollisionEnter(Collision collision)
    {
        CheckButtonPressOnCollision(collision);
    }

    /// <summary>
    /// Called when an object leaves this object's collider (button)
    /// </summary>
    /// <param name="other">Collision object that occurred</param>
    public void OnCollisionExit(Collision other)
    {
        // Make sure the collider is the last gameobject we ran OnEnter on
        if (other.collider.gameObject != _lastTouched) return;
        // Clearing this re-arms the canvas for the next touch, since entries are ignored while a
        // touch is held.
        _lastTouched = null;
        
        if (_selectedSlider)
        {
            ExecuteEvents.Execute(_selectedSlider.gameObject,
                new PointerEventData(EventSystem.current),
                ExecuteEvents.pointerExitHandler);

            _selectedSlider = null;
        }

        if (_selectedScrollbar)
        {
            ExecuteEvents.Execute(_selectedScrollbar.gameObject,
                new PointerEventData(EventSystem.current),
                ExecuteEvents.pointerExitHandler);

            _selectedScrollbar = null;
        }
    }
    
    /// <summary>
    /// Caches all of the Selectable components for the given canvas
    /// </summary>
    public void CacheSelectables()
    {
        // Clearing first means a missing RectTransform leaves the list empty rather than stale.
        _selectables.Clear();
        
        if (!_canvasRectTransform) return;

        foreach (var selectable in _canvasRectTransform.GetComponentsInChildren<Selectable>())
        {
            _selectables.Add(selectable);
        }
    }
    
    /// <summary>
    /// Holds all logic for checking a collision on this object (button),
    /// and if it intersects with any of the Selectable objects, will invoke
    /// any events that it has.
    /// </summary>
    /// <param name="collision">Collision object that occurred</param>
    private void CheckButtonPressOnCollision(Collision collision)
    {
        // Make sure collision has valid rigidbody
        if (usesTouchCooldown && _isOnCooldown || _lastTouched || !collision.collider.attachedRigidbody)
        {
            return;
        }
        
        // Make sure that the object that collided is a fingertip
        if (!collision.collider.attachedRigidbody.gameObject.IsTaggedAs(_acceptedHandTag))
        {
            return;
        }
        
        // Last touched prevents duplicate touch inputs
        _lastTouched = collision.collider.gameObject;
        
        // Cast to physical hand to check pose.
        var hand = collision.collider.attachedRigidbody.GetComponent<Hand>();
        
        // Return if the object is not making the required pose (returns true if we don't require a pose).
        if (requireHandPoseTouch && !pointer.IsHandInPose(hand, requiredHandPose))
        {
            return;
        }
        
        // If this pressed is caused by a valid fingertip, store it in
        // a globals so another part of this script (Update) can update
        // this buttons position relative to the press currently underway.
        _fingerTip = collision.gameObject;
        
        // Get the rigidbody's contact point in this collision (used as "global" point)
        _globalPoint = collision.contacts[0].point;
        
        // Get the collisions global point converted to local coordinates
        _localPoint = _canvasRectTransform.InverseTransformPoint(_globalPoint);

        if (recacheSelectablesOnSelect)
        {
            CacheSelectables();
        }
        
        if (usesTouchCooldown)
        {
            _isOnCooldown = true;
            // Cooldown starts even if the press lands on no Selectable.
            StartButtonCooldown();
        }

        // If the collision has infact collided with any of the given selectables,
        //  let this collision be a valid button press.
        foreach (var selectable in _selectables)
        {
            // Disabled, non-interactable or inactive Selectables are skipped, so stale cache
            // entries are harmless.
            if (!selectable.enabled || !selectable.interactable
                || !selectable.gameObject.activeInHierarchy) continue;
            
            selectable.GetComponent<RectTransform>().GetWorldCorners(_corners);
            // World corners 0 and 2 are bottom-left and top-right, and they are compared in the
            // canvas's local space.
            var selectableMin = _canvasRectTransform.InverseTransformPoint(_corners[0]);
            var selectableMax = _canvasRectTransform.InverseTransformPoint(_corners[2]);
            var isInRangeX = InRange(_localPoint.x, selectableMin.x, selectableMax.x);
            var isInRangeY = InRange(_localPoint.y, selectableMin.y, selectableMax.y);

            if (!(isInRangeX && isInRangeY))
                continue;

            // Only the slider is reset here, so a scrollbar chosen earlier in this loop stays
            // selected.
            _selectedSlider = null;
            
            switch (selectable)
            {
                case Slider _:
                    ExecuteEvents.Execute(selectable.gameObject,
                        new PointerEventData(EventSystem.current),
                        ExecuteEvents.pointerEnterHandler);

                    // If the button being pressedis a slider, get set it as the global selectedSlider
                    if (selectable.GetComponent<MenuSlider>())
                        _selectedSlider = selectable.GetComponent<MenuSlider>();
                    break;
                case Scrollbar _:
                    ExecuteEvents.Execute(selectable.gameObject,
                        new PointerEventData(EventSystem.current),
                        ExecuteEvents.pointerEnterHandler);

                    // If the button being pressed is a scrollbar, set it as the global selectedScrollbar
                    if (selectable.GetComponent<MenuScrollbar>())
                        _selectedScrollbar = selectable.GetComponent<MenuScrollbar>();
                    break;
                default:
                    // Invoke any of the events the button has
                    ExecuteEvents.Execute(selectable.gameObject,
                        new BaseEventData(EventSystem.current),
                        ExecuteEvents.submitHandler);
                    break;
            }

            // Haptics and sound play once for every Selectable hit, so overlapping Selectables
            // trigger them several times.
            if (playHapticsOnSelect)
            {
                hand.PlayHapticVibration();
            }

            if (playAudioOnSelect)
            {
                if (audioSource)
                {
                    audioSource.PlayOneShot(selectSound);
                }
                else
                {
                    // Without an AudioSource the sound is played at the canvas position through
                    // the shared sound system.
                    LazySoundSystem.PlaySound(selectSound, "default", transform.position);
                }
            }
        }
    }
    
    /// <summary>
    /// Checks a given number to see if it is in range of min and max, inclusive.
    /// </summary>
    /// <param name="number">Number to be checked</param>
    /// <param name="min">Minimum value of our range (inclusive)</param>
    /// <param name="max">Maximum value of our range (inclusive)</param>
    /// <returns>bool; true for number being in range, false for number being outside range</returns>
    private static bool InRange(float number, float min, float max)
    {
        // A zero-width rect never counts as a hit.
        if (Mathf.Abs(min - max) < float.Epsilon)
        {
            return false;
        }
        
        // Swapping makes the test work whatever the rect's axis orientation.
        if (min > max)
        {
            (min, max) = (max, min);
        }
        
        return (number >= min && number <= max);
    }

    // Draws a sphere at the selected gameObject on the canvas
    private void OnDrawGizmos()
    {
        if (!debugMode)
        {
            return;
        }

        if (!Application.isPlaying)
        {
            return;
        }
        
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(_canvasRectTransform.TransformPoint(_localPoint), 0.0025f);
        Gizmos.DrawRay(_canvasRectTransform.position, _canvasRectTransform.forward);
    }

    private void StartButtonCooldown()
    {
        StartCoroutine(ButtonCooldownCoroutine());
    }

    private IEnumerator ButtonCooldownCoroutine()
    {
        yield return _touchCooldownDelay;
        _isOnCooldown = false;
    }

    /// <summary>
    /// Clear cooldown when disabled, resets button for when re-enabled
    /// Prevents button cooldowns from being lost
    /// </summary>
    public void OnDisable()
    {
        // A coroutine stops when the object is disabled, so without this reset the button would
        // stay on cooldown forever after being re-enabled.
        _isOnCooldown = false;
    }
}
