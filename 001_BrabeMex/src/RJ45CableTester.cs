/*
 * Drives a handheld cable tester body, the grabbable plug on its outward cable, and two rows of
 * eight pin circles for the local and remote ends. Awake caches the cable's local pose and each
 * pin's original sprite and colour. It also hooks the cable's release event, which reparents an
 * unplugged cable to the tester. A connected pin gets connectedSprite and connectedColor. A
 * disconnected pin gets its cached sprite back but takes disconnectedColor. Callers set
 * keystoneWiringFixed, then ConnectLocalBasedOnKeystoneState lights either all local pins or all
 * except pins 3 and 6.
 */
using UnityEngine;
using UnityEngine.UI;
using Autohand;
using NaughtyAttributes;

public class RJ45CableTester : MonoBehaviour
{
  private Grabbable grabbable;
  /// <summary>
  /// This plug is a separate grabbable from the tester body. Awake dereferences it without a null
  /// check, so it must be assigned.
  /// </summary>
  [SerializeField] private Grabbable outwardCableRJ45Grabbable;
  [SerializeField] private Transform resetTransform;
  [SerializeField] private TaggedOverlapChecker walljackOverlapChecker;

  [Header("Sprites")]
  [SerializeField] private Sprite connectedSprite;
  /// <summary>
  /// Filled in Awake and indexed as pin number minus one. Entries for missing Image slots stay
  /// null.
  /// </summary>
  private Sprite[] _cachedLocalSprites;
  private Sprite[] _cachedRemoteSprites;
  private Vector3 outwardCableCachedPosLocal;
  private Quaternion outwardCableCachedRotLocal;

  private Vector3 cableResetPos = new Vector3(-0.10519954f, 0.036399983f, 0.0035002884f);

  [Header("Local Pin Circles")]
  [SerializeField] private Image[] localPinCircles = new Image[PinCount];

  [Header("Remote Pin Circles")]
  [SerializeField] private Image[] remotePinCircles = new Image[PinCount];

  [Header("Colors")]
  [SerializeField] private Color connectedColor = new Color32(35, 147, 43, 255);
  [SerializeField] private Color disconnectedColor = new Color32(65, 65, 65, 255);

  private Color[] _cachedLocalColors;
  private Color[] _cachedRemoteColors;

  private const int PinCount = 8;
  private const int Pin3Index = 2;
  private const int Pin6Index = 5;

  /// <summary>
  /// Defaults to false. It is written only by SetKeystoneWiringFixed and read only by
  /// ConnectLocalBasedOnKeystoneState.
  /// </summary>
  private bool keystoneWiringFixed;

  private void Awake()
  {
    grabbable = GetComponent<Grabbable>();
    // The pose is cached relative to the tester so ResetCableLocal can put the cable back where it
    // started.
    outwardCableCachedPosLocal = outwardCableRJ45Grabbable.transform.localPosition;
    outwardCableCachedRotLocal = outwardCableRJ45Grabbable.transform.localRotation;

    outwardCableRJ45Grabbable.OnGrabEvent += OnCableGrab;
    outwardCableRJ45Grabbable.OnReleaseEvent += OnCableRelease;
    // This must run before any pin is set, because disconnected visuals read the cached sprites.
    CacheOriginalVisuals();
  }

  private void CacheOriginalVisuals()
  {
    _cachedLocalSprites = new Sprite[PinCount];
    _cachedRemoteSprites = new Sprite[PinCount];
    _cachedLocalColors = new Color[PinCount];
    _cachedRemoteColors = new Color[PinCount];

    for (int i = 0; i < PinCount; i++)
    {
      if (IsValidIndex(localPinCircles, i) && localPinCircles[i])
      {
        _cachedLocalSprites[i] = localPinCircles[i].sprite;
        _cachedLocalColors[i] = localPinCircles[i].color;
      }

      if (IsValidIndex(remotePinCircles, i) && remotePinCircles[i])
      {
        _cachedRemoteSprites[i] = remotePinCircles[i].sprite;
        _cachedRemoteColors[i] = remotePinCircles[i].color;
      }
    }
  }

  private void OnCableGrab(Hand hand, Grabbable grabbable)
  {
  }

  private void OnCableRelease(Hand hand, Grabbable grabbable)
  {
    // If released while not connected to anything,
    // parent the wiretester cable back to the tester.
    if (grabbable.placePoint == null)
    {
      // A plug left in mid-air follows the tester again. A plug seated in a placepoint keeps its
      // current parent.
      grabbable.transform.parent = this.transform;
    }
  }

  public void ForceHandRelease()
  {
    grabbable.ForceHandsRelease();
    outwardCableRJ45Grabbable.ForceHandsRelease();
  }

  public void ReleaseAndDisableGrabbing()
  {
    grabbable.ForceHandsRelease();
    // With handType none no hand can grab either object until ReenableGrabbingAndReset sets both
    // back to both.
    grabbable.handType = HandType.none;
    outwardCableRJ45Grabbable.ForceHandsRelease();
    outwardCableRJ45Grabbable.handType = HandType.none;
  }

  public void ReenableGrabbingAndReset()
  {
    // The plug is unseated first so it does not stay in the placepoint when the body moves.
    if (outwardCableRJ45Grabbable.placePoint)
    {
      outwardCableRJ45Grabbable.placePoint.Remove(outwardCableRJ45Grabbable);
    }
    // Only the body is moved here. ResetCableLocal restores the cable pose separately.
    this.transform.position = resetTransform.position;
    this.transform.rotation = resetTransform.rotation;

    grabbable.handType = HandType.both;
    outwardCableRJ45Grabbable.handType = HandType.both;
  }

  public void ResetCableLocal()
  {
    outwardCableRJ45Grabbable.transform.parent = this.transform;
    outwardCableRJ45Grabbable.transform.localPosition = outwardCableCachedPosLocal;
    outwardCableRJ45Grabbable.transform.localRotation = outwardCableCachedRotLocal;
  }

  [Button]
  public void MakeAllRemoteConnected()
  {
    SetAllPins(remotePinCircles, _cachedRemoteSprites, true);
  }

  [Button]
  public void MakeAllRemoteDisconnected()
  {
    SetAllPins(remotePinCircles, _cachedRemoteSprites, false);
  }

  [Button]
  public void MakeAllLocalConnected()
  {
    SetAllPins(localPinCircles, _cachedLocalSprites, true);
  }

  [Button]
  public void MakeAllLocalDisconnected()
  {
    SetAllPins(localPinCircles, _cachedLocalSprites, false);
  }

  [Button]
  public void MakeAllLocalConnectedExceptFor3And6()
  {
    // Pin numbers here are 1-based, so pins 3 and 6 map to indices 2 and 5.
    MakeAllLocalConnected();

    SetLocalPinConnected(3, false);
    SetLocalPinConnected(6, false);
  }

  public void SetLocalPinConnected(int pinNumber, bool connected)
  {
    SetPinConnected(localPinCircles, _cachedLocalSprites, pinNumber, connected);
  }

  public void SetRemotePinConnected(int pinNumber, bool connected)
  {
    SetPinConnected(remotePinCircles, _cachedRemoteSprites, pinNumber, connected);
  }

  private void SetAllPins(Image[] pins, Sprite[] cachedSprites, bool connected)
  {
    for (int i = 0; i < PinCount; i++)
    {
      SetPinVisual(pins, cachedSprites, i, connected);
    }
  }

  private void SetPinConnected(Image[] pins, Sprite[] cachedSprites, int pinNumber, bool connected)
  {
    // Converts the pin number to an index. Pin 3 becomes index 2; pin 9 becomes index 8 and is
    // rejected with a warning.
    int index = pinNumber - 1;

    if (index < 0 || index >= PinCount)
    {
      Debug.LogWarning($": Pin number {pinNumber} is invalid. Use 1-8.");
      return;
    }

    SetPinVisual(pins, cachedSprites, index, connected);
  }

  private void SetPinVisual(Image[] pins, Sprite[] cachedSprites, int index, bool connected)
  {
    // Missing or null pin images are skipped silently.
    if (!IsValidIndex(pins, index) || !pins[index])
      return;

    if (connected)
    {
      pins[index].sprite = connectedSprite;
      pins[index].color = connectedColor;
    }
    else
    {
      // The cached sprite is restored, but the colour is always disconnectedColor, not the cached
      // colour.
      pins[index].sprite = cachedSprites[index];
      pins[index].color = disconnectedColor;
    }
  }

  private bool IsValidIndex(Image[] array, int index)
  {
    return array != null && index >= 0 && index < array.Length;
  }

  public void SetKeystoneWiringFixed(bool fixedWiring)
  {
    keystoneWiringFixed = fixedWiring;
  }

  public void ConnectLocalBasedOnKeystoneState()
  {
    if (keystoneWiringFixed)
    {
      // User has "correct" wiring, so pins 3 and 6 should be connected.
      MakeAllLocalConnected();
    }
    else
    {
      // User has been asked the fix the wiring of pins 3 and 6, but hasn't done it yet, so pins 3 and 6 should remain disconnected.
      MakeAllLocalConnectedExceptFor3And6();
    }
  }

  /// <summary>
  /// Unlike the local row, the remote row ignores keystoneWiringFixed.
  /// </summary>
  public void ConnectRemoteAlwaysValid()
  {
    MakeAllRemoteConnected();
  }
}
