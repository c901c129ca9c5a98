/*
 * Component holding a plug's VoltageCarrier, which PoEInlineTester reads, plus an optional
 * LVEWire.
 */
using UnityEngine;

public class RJ45Connector : MonoBehaviour
{
  public VoltageCarrier voltageCarrier;
  public LVEWire optionalWireParent;
}
