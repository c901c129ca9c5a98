/*
 * Shared tuning asset for BallAndSocket: the rotation axes, inversion, -1 to 1 axis output,
 * haptics, and the angle limits in degrees. The default of ±540 allows three full turns, giving a
 * Length of 1080.
 */
using SolreTix;
using UnityEngine;

[CreateAssetMenu(fileName = "new BallAndSocketSettings", menuName = "ScriptableObjects/BallAndSocketSettings")]
public class BallAndSocketSettings : ScriptableObject
{
    public float Length => MaxAngle - MinAngle;
    public MathAxis axis1;
    public MathAxis axis2;
    public bool InvertControl;
    public bool AxisOutput;
    public bool OutputHaptics;
    public float MaxAngle = 540;
    public float MinAngle = -540;
}
