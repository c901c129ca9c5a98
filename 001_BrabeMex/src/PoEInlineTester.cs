/*
 * Simulates an in-line PoE tester with two placepoints: a plug placed on the left feeds the top
 * display and LED row, and a plug on the right feeds the bottom row. The place and remove handlers
 * find a VoltageCarrier through the plug's RJ45Connector. They raise the added or removed event
 * when a carrier is involved, then refresh the readings without drift. Update re-reads both
 * voltages every displayRefreshInterval seconds with random drift. RefreshTesterState then pushes
 * the shared plug and carrier fields to the connected LEDs, display text, PoE mode LEDs and pass
 * LED. Handlers are subscribed in Awake and unsubscribed in OnDestroy.
 */
using UnityEngine;
using TMPro;
using Autohand;

public class PoEInlineTester : MonoBehaviour
{
  /// <summary>
  /// Added is raised only when a placed plug resolves a carrier; removed is raised only when the
  /// tracked plug being removed had one. A plug without a carrier raises neither event.
  /// </summary>
  public delegate void ValidConnectionChangedDelegate();
  public event ValidConnectionChangedDelegate OnValidConnectionAdded;
  public event ValidConnectionChangedDelegate OnValidConnectionRemoved;
  public enum PoEMode
  {
    None,
    AtA,
    AtB,
  }

  [Header("Displays")]
  [SerializeField] private TMP_Text topDisplayText;
  [SerializeField] private TMP_Text bottomDisplayText;
  /// <summary>
  /// Shown when a side has no plug or its plug has no carrier.
  /// </summary>
  [SerializeField] private string noReadingText = "0.0V";

  [Header("Top Row LEDs")]
  [SerializeField] private GameObject topAtALed;
  [SerializeField] private GameObject topAtBLed;
  [SerializeField] private GameObject topReverseLed;

  [Header("Bottom Row LEDs")]
  [SerializeField] private GameObject bottomAtALed;
  [SerializeField] private GameObject bottomAtBLed;
  [SerializeField] private GameObject bottomReverseLed;

  [Header("Connection LEDs")]
  [SerializeField] private GameObject leftConnectedLed;
  [SerializeField] private GameObject rightConnectedLed;
  [SerializeField] private GameObject passLed;
  /// <summary>
  /// When false, a pass needs only one side to have a carrier, as long as both sides have a plug
  /// placed.
  /// </summary>
  [SerializeField] private bool requireBothSidesPoweredForPass = false;

  [Header("Placepoints")]
  [SerializeField] private PlacePointNetworked leftPlacepoint;
  [SerializeField] private PlacePointNetworked rightPlacepoint;

  /// <summary>
  /// A reverse flag only lights that row's reverse LED, and only while the row is lit at all. It
  /// does not change any voltage.
  /// </summary>
  [SerializeField] private bool reverseTop = false;
  [SerializeField] private bool reverseBottom = false;

  [Header("Display Simulation")]
  [SerializeField] private bool enableDisplayDrift = true;
  [SerializeField] private float displayRefreshInterval = 0.25f;
  /// <summary>
  /// Drift is a uniform offset in the range -maxDisplayDrift to +maxDisplayDrift. With the default
  /// 0.15, an actual 48.0V may show anywhere from 47.85 to 48.15 before formatting.
  /// </summary>
  [SerializeField] private float maxDisplayDrift = 0.15f;

  [Header("Rules")]
  [SerializeField] private float mismatchTolerance = 1f;
  [SerializeField] private bool requireMatchingVoltageTypeForPass = true;

  [Header("PoE Simulation")]
  [SerializeField] private PoEMode defaultMode = PoEMode.AtA;

  /// <summary>
  /// A non-null value means something is placed, even if it carries no voltage. The connected LEDs
  /// follow these fields, not the carriers.
  /// </summary>
  private GameObject connectedRJ45Left;
  private GameObject connectedRJ45Right;

  private VoltageCarrier leftCarrier;
  private VoltageCarrier rightCarrier;

  /// <summary>
  /// These are the last computed readings, set on every place or remove and on each Update tick.
  /// </summary>
  private float topDisplayedVoltage;
  private float bottomDisplayedVoltage;
  /// <summary>
  /// Update does nothing until Time.time reaches this value.
  /// </summary>
  private float nextDisplayRefreshTime;

  private void Awake()
  {
    if (leftPlacepoint != null)
    {
      leftPlacepoint.OnPlaceEvent += HandleLeftConnectorPlaced;
      leftPlacepoint.OnRemoveEvent += HandleLeftConnectorRemoved;
    }

    if (rightPlacepoint != null)
    {
      rightPlacepoint.OnPlaceEvent += HandleRightConnectorPlaced;
      rightPlacepoint.OnRemoveEvent += HandleRightConnectorRemoved;
    }
  }

  private void OnDestroy()
  {
    if (leftPlacepoint != null)
    {
      leftPlacepoint.OnPlaceEvent -= HandleLeftConnectorPlaced;
      leftPlacepoint.OnRemoveEvent -= HandleLeftConnectorRemoved;
    }

    if (rightPlacepoint != null)
    {
      rightPlacepoint.OnPlaceEvent -= HandleRightConnectorPlaced;
      rightPlacepoint.OnRemoveEvent -= HandleRightConnectorRemoved;
    }
  }

  private void Start()
  {
    // Start shows the exact voltages first, so drift only appears from the first Update tick
    // onward.
    RefreshDisplayedVoltages(true);
    RefreshTesterState();
  }

  private void Update()
  {
    if (Time.time < nextDisplayRefreshTime)
    {
      return;
    }

    RefreshDisplayedVoltages(false);
    RefreshTesterState();
    // The next tick is scheduled only after a refresh, so ticks are at least one interval apart
    // whatever the frame rate.
    nextDisplayRefreshTime = Time.time + displayRefreshInterval;
  }

  public void HandleLeftConnectorPlaced(Autohand.PlacePoint placepoint, Autohand.Grabbable grabbable)
  {
    if (grabbable == null) return;

    // This replaces any earlier left plug without raising a removed event for it.
    connectedRJ45Left = grabbable.gameObject;
    leftCarrier = ResolveVoltageCarrier(connectedRJ45Left);

    if (leftCarrier != null)
      OnValidConnectionAdded?.Invoke();

    RefreshDisplayedVoltages(true);
    RefreshTesterState();
  }

  public void HandleLeftConnectorRemoved(Autohand.PlacePoint placepoint, Autohand.Grabbable grabbable)
  {
    if (grabbable == null) return;

    // Removing an object other than the tracked plug leaves the state unchanged, but the display
    // is still refreshed.
    if (connectedRJ45Left == grabbable.gameObject)
    {
      // The carrier is captured before the fields are cleared, so the removed event fires only if
      // a carrier was attached.
      var wasValidLeftCarrier = leftCarrier;
      connectedRJ45Left = null;
      leftCarrier = null;

      if (wasValidLeftCarrier != null)
        OnValidConnectionRemoved?.Invoke();
    }

    RefreshDisplayedVoltages(true);
    RefreshTesterState();
  }

  public void HandleRightConnectorPlaced(Autohand.PlacePoint placepoint, Autohand.Grabbable grabbable)
  {
    if (grabbable == null) return;

    connectedRJ45Right = grabbable.gameObject;
    rightCarrier = ResolveVoltageCarrier(connectedRJ45Right);

    if (rightCarrier != null)
      OnValidConnectionAdded?.Invoke();

    RefreshDisplayedVoltages(true);
    RefreshTesterState();
  }

  public void HandleRightConnectorRemoved(Autohand.PlacePoint placepoint, Autohand.Grabbable grabbable)
  {
    if (grabbable == null) return;

    if (connectedRJ45Right == grabbable.gameObject)
    {
      var wasValidRightCarrier = rightCarrier;
      connectedRJ45Right = null;
      rightCarrier = null;
      if (wasValidRightCarrier != null)
        OnValidConnectionRemoved?.Invoke();
    }

    RefreshDisplayedVoltages(true);
    RefreshTesterState();
  }

  private void RefreshTesterState()
  {
    SetActiveSafe(leftConnectedLed, connectedRJ45Left != null);
    SetActiveSafe(rightConnectedLed, connectedRJ45Right != null);

    UpdateDisplay(topDisplayText, connectedRJ45Left, leftCarrier, topDisplayedVoltage);
    UpdateDisplay(bottomDisplayText, connectedRJ45Right, rightCarrier, bottomDisplayedVoltage);

    UpdatePoERowLeds(connectedRJ45Left, leftCarrier, topAtALed, topAtBLed, topReverseLed, reverseTop);
    UpdatePoERowLeds(connectedRJ45Right, rightCarrier, bottomAtALed, bottomAtBLed, bottomReverseLed, reverseBottom);

    // The pass LED is set last and reads the fields the handlers have just updated.
    SetActiveSafe(passLed, EvaluatePassState());
  }

  private void RefreshDisplayedVoltages(bool immediate)
  {
    topDisplayedVoltage = GetDisplayedVoltage(leftCarrier, immediate);
    bottomDisplayedVoltage = GetDisplayedVoltage(rightCarrier, immediate);

    // An immediate refresh pushes the next drift tick back a full interval, so an exact reading
    // stays on screen for at least that long.
    if (immediate)
    {
      nextDisplayRefreshTime = Time.time + displayRefreshInterval;
    }
  }

  private float GetDisplayedVoltage(VoltageCarrier carrier, bool immediate)
  {
    if (carrier == null)
      return 0f;

    var actualVoltage = carrier.CurrentVoltage;

    if (!enableDisplayDrift || immediate)
      return actualVoltage;

    var drift = Random.Range(-maxDisplayDrift, maxDisplayDrift);
    var displayedVoltage = actualVoltage + drift;

    // The reading is clamped so drift never shows a negative voltage. For example, an actual 0.1
    // with drift -0.15 shows 0.0.
    if (displayedVoltage < 0f)
      displayedVoltage = 0f;

    return displayedVoltage;
  }

  private void UpdateDisplay(TMP_Text display, GameObject connectorObject, VoltageCarrier carrier, float displayedVoltage)
  {
    if (display == null) return;

    if (connectorObject == null || carrier == null)
    {
      display.SetText(noReadingText);
      return;
    }

    // The reading is formatted to one decimal place, so 48.04 shows as "48.0V".
    display.SetText("{0:0.0}V", displayedVoltage);
  }

  private void UpdatePoERowLeds(GameObject connectorObject, VoltageCarrier carrier, GameObject atALed, GameObject atBLed, GameObject reverseLed, bool isReversed)
  {
    // The actual voltage is used here, not the drifted reading, so drift cannot switch the LEDs. A
    // carrier at 0.01V or less counts as unpowered.
    if (connectorObject == null || carrier == null || carrier.CurrentVoltage <= 0.01f)
    {
      SetActiveSafe(atALed, false);
      SetActiveSafe(atBLed, false);
      SetActiveSafe(reverseLed, false);
      return;
    }

    var atAActive = defaultMode == PoEMode.AtA;
    var atBActive = defaultMode == PoEMode.AtB;

    SetActiveSafe(atALed, atAActive);
    SetActiveSafe(atBLed, atBActive);
    SetActiveSafe(reverseLed, isReversed);
  }

  /// <summary>
  /// Both plugs must be placed. Which carriers are needed depends on
  /// requireBothSidesPoweredForPass. Type and voltage are compared only when both carriers exist.
  /// For example, with the flag false, a left carrier and no right carrier still passes.
  /// </summary>
  private bool EvaluatePassState()
  {
    if (connectedRJ45Left == null || connectedRJ45Right == null)
      return false;

    if (requireBothSidesPoweredForPass)
    {
      if (leftCarrier == null || rightCarrier == null)
        return false;
    }
    else
    {
      if (leftCarrier == null && rightCarrier == null)
        return false;
    }

    if (leftCarrier != null && rightCarrier != null)
    {
      if (requireMatchingVoltageTypeForPass && leftCarrier.Type != rightCarrier.Type)
        return false;

      if (Mathf.Abs(leftCarrier.CurrentVoltage - rightCarrier.CurrentVoltage) > mismatchTolerance)
        return false;
    }

    return true;
  }

  private VoltageCarrier ResolveVoltageCarrier(GameObject rootObject)
  {
    if (rootObject == null)
      return null;

    // The root object is checked first, then its children.
    RJ45Connector connector = rootObject.GetComponent<RJ45Connector>();

    if (connector == null)
      connector = rootObject.GetComponentInChildren<RJ45Connector>();

    if (connector == null)
      return null;

    // This may still be null if the connector has no carrier assigned, which the callers treat as
    // an unpowered plug.
    return connector.voltageCarrier;
  }

  private void SetActiveSafe(GameObject targetObject, bool isActive)
  {
    if (targetObject != null)
      targetObject.SetActive(isActive);
  }

  public void DisconnectAllConnectors()
  {
    DisconnectConnector(leftPlacepoint);
    DisconnectConnector(rightPlacepoint);
  }

  private void DisconnectConnector(PlacePointNetworked placepoint)
  {
    // A placepoint with nothing placed is skipped.
    if (placepoint == null || placepoint.placedObject == null) return;

    placepoint.Remove();
  }
}
