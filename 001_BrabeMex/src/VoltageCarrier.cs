/*
 * Gives an object a voltage type and value that a multimeter can measure through probe contacts.
 * When supportsMultimeter is set, Awake subscribes to every probe terminal's enter and exit
 * events. Each event goes to ValidateMultimeter, which works out the probe's color and tells the
 * LVEMultimeter to set or clear that probe's positive or negative contact. It passes this carrier
 * so the meter can read its values.
 */
using System;
using UnityEngine;
using NaughtyAttributes;
using UnityEngine.Events;
using BrabeMex.Misc;

public class VoltageCarrier : MonoBehaviour
{
    [HeaderAttribute("Voltage Settings")]
    [SerializeField] private VoltageType voltageType;
    [SerializeField] private float currentVoltage = 48f;
    [SerializeField] private LVEMultimeter multimeter;
    [SerializeField] private bool supportsMultimeter;
    /// <summary>
    /// Shown in the inspector only when supportsMultimeter is on, and subscribed only when that
    /// flag is true at Awake; changing the flag later adds no listeners.
    /// </summary>
    [SerializeField, ShowIf("supportsMultimeter")] private MultimeterProbeTrigger[] probeTerminals;

    public bool isConnected = true;

    public VoltageType Type
    {
        get { return voltageType; }
    }
    public float CurrentVoltage
    {
        get { return currentVoltage; }
    }

    private void Awake()
    {
        if(supportsMultimeter)
        {
            foreach(MultimeterProbeTrigger terminal in probeTerminals)
            {
                terminal.onProbeEnter.AddListener(HandleProbeEnter);
                terminal.onProbeExit.AddListener(HandleProbeExit);
            }
        }
    }

    public void SetIsConnected(bool isConnected)
    {
        this.isConnected = isConnected;
    }
    /// <summary>
    /// Overwrites the value with no range check; the default is 48.
    /// </summary>
    public void SetVoltage(float newVoltage)
    {
        currentVoltage = newVoltage;
    }

    public void HandleProbeEnter(GameObject probeObject, bool isPositiveTerminal)
    {
        ValidateMultimeter(probeObject, isPositiveTerminal, true);
    }
    public void HandleProbeExit(GameObject probeObject, bool isPositiveTerminal)
    {
        ValidateMultimeter(probeObject, isPositiveTerminal, false);
    }

    private void ValidateMultimeter(GameObject probeObject, bool isPositiveTerminal, bool setProbe)
    {
        // Without a multimeter or a probe object the event is ignored.
        if (multimeter == null || probeObject == null) { return; }

        // Red is tested first, so an object carrying both tags is treated as red; an object with
        // neither tag does nothing.
        if (IsRedProbe(probeObject))
        {
            if (setProbe)
            {
                if (isPositiveTerminal)
                    multimeter.SetRedProbePositiveContact(this);
                else
                    multimeter.SetRedProbeNegativeContact(this);
            }
            else
            {
                if (isPositiveTerminal)
                    multimeter.ClearRedProbePositiveContact(this);
                else
                    multimeter.ClearRedProbeNegativeContact(this);
            }
        }
        else if (IsBlackProbe(probeObject))
        {
            if (setProbe)
            {
                if (isPositiveTerminal)
                    multimeter.SetBlackProbePositiveContact(this);
                else
                    multimeter.SetBlackProbeNegativeContact(this);
            }
            else
            {
                if (isPositiveTerminal)
                    multimeter.ClearBlackProbePositiveContact(this);
                else
                    multimeter.ClearBlackProbeNegativeContact(this);
            }
        }
    }

    /// <summary>
    /// Checks the object and its direct children only; deeper descendants are not searched.
    /// </summary>
    private bool IsRedProbe(GameObject obj)
    {
        if (obj.IsTaggedAs("Red_Probe"))
            return true;

        foreach (Transform child in obj.transform)
        {
            if (child.gameObject.IsTaggedAs("Red_Probe"))
                return true;
        }

        return false;
    }
    private bool IsBlackProbe(GameObject obj)
    {
        if (obj.IsTaggedAs("Black_Probe"))
            return true;

        foreach (Transform child in obj.transform)
        {
            if (child.gameObject.IsTaggedAs("Black_Probe"))
                return true;
        }

        return false;
    }

    public enum VoltageType
    {
        DC, AC
    };
}
