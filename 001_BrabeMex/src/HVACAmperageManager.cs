/*
 * Keeps an amperage display for two indoor units. SetMachine1 and SetMachine2 record each unit's
 * power and update its On/Off label and indicator texture. SetPlacedTrue and SetPlacedFalse record
 * whether the meter is attached. Update turns these flags into a reading every frame; the remote
 * calls the machine setters.
 */
using UnityEngine.UI;
using TMPro;
using UnityEngine;
using Autohand;

public class HVACAmperageManager : MonoBehaviour
{
    [SerializeField]
    private Text AmperageTextComponent;

    [SerializeField]
    private RawImage IndoorUnit1Indicator;
    [SerializeField]
    private RawImage IndoorUnit2Indicator;

    [SerializeField]
    private Texture2D OnIndicator;
    [SerializeField]
    private Texture2D OffIndicator;

    [SerializeField]
    private TextMeshProUGUI IndoorUnit1;
    [SerializeField]
    private TextMeshProUGUI IndoorUnit2;
    [SerializeField]
    private TextMeshProUGUI AmpmeterConnected;
    [SerializeField]
    private TextMeshProUGUI CurrentAmperage;
    public string AmperageValue = "0.5 A";

    public bool isPlaced = false;
    public bool machine1 = false;
    public bool machine2 = false;

    /// <summary>
    /// The reading depends only on how many units are on: none gives "0.2 A", one gives "2.5 A" and
    /// both give "4.2 A". When the meter is not placed, CurrentAmperage shows "0.0 A".
    /// AmperageTextComponent still shows the last computed AmperageValue, or its initial "0.5 A" if
    /// none has been computed yet.
    /// </summary>
    private void Update()
    {
        if (isPlaced)
        {
            if (machine1 == false && machine2 == false)
            {
                AmperageValue = "0.2 A";
            }

            else if (machine1 == false && machine2 == true || machine1 == true && machine2 == false)
            {
                AmperageValue = "2.5 A";
            }

            else if (machine1 == true && machine2 == true)
            {
                AmperageValue = "4.2 A";
            }

            CurrentAmperage.text = AmperageValue;
        }
        else
        {
            CurrentAmperage.text = "0.0 A";
        }
        AmperageTextComponent.text = AmperageValue;
    }

    public void SetMachine1(bool isOn)
    {
        machine1 = isOn;

        if (isOn)
        {
            IndoorUnit1.text = "On";
            IndoorUnit1Indicator.texture = OnIndicator;
        }
        else
        {
            IndoorUnit1.text = "Off";
            IndoorUnit1Indicator.texture = OffIndicator;
        }
    }

    public void SetMachine2(bool isOn)
    {
        machine2 = isOn;
        if (isOn)
        {
            IndoorUnit2.text = "On";
            IndoorUnit2Indicator.texture = OnIndicator;
        }
        else
        {
            IndoorUnit2.text = "Off";
            IndoorUnit2Indicator.texture = OffIndicator;
        }
    }

    public void SetPlacedTrue()
    {
        isPlaced = true;
        AmpmeterConnected.text = "YES";
    }

    public void SetPlacedFalse()
    {
        isPlaced = false;
        AmpmeterConnected.text = "NO";
    }

    /// <summary>
    /// Replaces the Grabbable's onGrab event with a new empty instance, dropping any listeners held
    /// by the previous instance.
    /// </summary>
    public void AmperageGrabbed()
    {
        this.GetComponent<Grabbable>().onGrab = new UnityHandGrabEvent();
    }
}
