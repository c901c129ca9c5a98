/*
 * Threshold reader whose value is built up in increments and reset to zero each time it is
 * enabled, switching an "Enabled" animator bool on and off with the component.
 */
using UnityEngine;

public class ApplyPadsReader : ThresholdReader
{
    [SerializeField] private Animator animator;
    private int ANIMATOR_PARAMETER = Animator.StringToHash("Enabled");

    public void IncrementValue(float value)
    {
        Value = Value + value;
    }

    internal override void Awake()
    {
        base.Awake();
        // Replaces any inspector-assigned animator with the Animator on this GameObject.
        animator = GetComponent<Animator>();
    }

    private void OnEnable()
    {
        // Every enable starts the accumulated value again from zero.
        Value = 0;
        animator.SetBool(ANIMATOR_PARAMETER, true);
    }

    private void OnDisable()
    {
        animator.SetBool(ANIMATOR_PARAMETER, false);
    }
}
