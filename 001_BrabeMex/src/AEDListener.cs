/*
 * Drives a simulated defibrillator through idle, charging, shock and done states. DoShock starts
 * charging and fires onCharge. Update then fills the charge bar over chargeDuration seconds and
 * fires onShock. For shockDuration seconds it shows four random characters from chars each frame.
 * It ends in DONE only if both pads report HasPad, and otherwise returns to IDLE. Reset shows the
 * inactive text and disables the component, which stops Update and makes DoShock return early
 * until the component is enabled again.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class AEDListener : MonoBehaviour
{
    public enum AEDState
    {
        IDLE,
        CHARGING,
        SHOCK,
        DONE
    }

    public AEDState State { get; private set; }

    [SerializeField] private float chargeDuration;
    [SerializeField] private float shockDuration;
    [SerializeField] private UnityEvent onCharge;
    [SerializeField] private UnityEvent onShock;

    [SerializeField] private Slider chargeBar;
    [SerializeField] private TextMeshProUGUI status;
    [SerializeField] private PadDetector pad1;
    [SerializeField] private PadDetector pad2;
    [SerializeField] private string idleS;
    [SerializeField] private string chargeS;
    [SerializeField] private string inactiveS;

    /// <summary>
    /// Seconds spent in the current timed state; the charging and shock phases share it and it is
    /// cleared between them.
    /// </summary>
    private float _t;
    private const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789_?|{}-=+()!@#$%^&*";
    private static readonly System.Random random = new System.Random();

    private void OnEnable()
    {
        status.text = idleS;
        chargeBar.value = 0;
    }

    /// <summary>
    /// Does not clear _t, so charging counts on from whatever _t holds; after a return to IDLE or a
    /// Reset that value is zero.
    /// </summary>
    public void DoShock()
    {
        if (!enabled) return;

        State = AEDState.CHARGING;
        status.text = chargeS;

        onCharge.Invoke();
    }

    private void Update()
    {
        switch (State)
        {
            case AEDState.CHARGING:
                _t += Time.deltaTime;
                // Example: with chargeDuration 2 and _t 0.5 the bar shows 0.25; the switch to
                // SHOCK below happens on the first frame _t reaches 2.
                chargeBar.value = _t / chargeDuration;
                if (_t < chargeDuration) break;
                State = AEDState.SHOCK;
                _t = 0;
                onShock.Invoke();
                break;

            case AEDState.SHOCK:
                _t += Time.deltaTime;
                status.text = new string(Enumerable.Repeat(chars, 4)
                                                   .Select(s => s[random.Next(s.Length)]).ToArray());
                if (_t < shockDuration) break;
                status.text = idleS;
                chargeBar.value = 0;
                if (pad1.HasPad && pad2.HasPad)
                {
                    State = AEDState.DONE;
                }
                else
                {
                    _t = 0;
                    State = AEDState.IDLE;
                }
                break;


            case AEDState.IDLE:
                break;

            case AEDState.DONE:
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    public void Reset()
    {
        chargeBar.value = 0;
        status.text = inactiveS;
        _t = 0;
        State = AEDState.IDLE;
        enabled = false;
    }
}
