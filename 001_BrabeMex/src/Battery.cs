/*
 * Holds a supply voltage plus its ground and supply pins.
 */
using UnityEngine;

public class Battery : MonoBehaviour
{
    public Pin GNDConnectable;
    public Pin VCCConnectable;
    public float voltage;
}
