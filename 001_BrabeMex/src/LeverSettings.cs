/*
 * Asset holding one lever's axis, angle range, notches and output flags.
 */
using UnityEngine;

[CreateAssetMenu(fileName ="new LeverSettings",menuName = "ScriptableObjects/LeverSettings")]
public class LeverSettings : ScriptableObject
{
    public SolreTix.MathAxis axis;
    public float MaxAngle = 540f;
    public float MinAngle = -540f;
    /// <summary>
    /// The full angle span; the defaults give 1080 degrees.
    /// </summary>
    public float Length { get { return MaxAngle - MinAngle; } }
    public bool InvertControl;
    public bool AxisOutput;
    public bool OutputHaptics;
    public bool SendOutputOnEquilibrate;
    [SerializeField]
    public Notches n;
}
