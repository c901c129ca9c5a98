/*
 * Holds per-object conveyor settings: a brake flag, an ignore-belt flag and a speed multiplier.
 * SetSpeedMultiplier clamps its input to 0–2, so 3 is stored as 2.
 */
using UnityEngine;

public class ConveyorRider : MonoBehaviour
{
    [SerializeField, Range(0.0f, 2.0f)]
    private float speedMultiplier = 1.0f;
    [SerializeField]
    private bool ignoreBelt = false;
    
    public bool Braked { get; private set; } = false;
    public bool IgnoreBelt => ignoreBelt;
    public float SpeedMultiplier => speedMultiplier;

    public void SetBraked(bool braked)
    {
        Braked = braked;
    }

    public void SetSpeedMultiplier(float mul)
    {
        speedMultiplier = Mathf.Clamp(mul, 0f, 2f);
    }
}
