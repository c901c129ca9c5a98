using UnityEngine;
using UnityEngine.UI;
using NaughtyAttributes;

/// <summary>
/// Binds a toggle to a fixed-interval or fixed-quantity flag on the owned DC and shows "X" when it
/// is on.
/// </summary>
public class StatsToggle : MonoBehaviour
{
    [SerializeField] ToggleType toggleType;
    [SerializeField] Text toggleValueTextObject;
    [SerializeField] StatsDataManager dataManager;
    string checkmarkTextValue = "X";
    string uncheckedTextValue = "";


    Toggle toggle;

    // Start is called before the first frame update
    void Start()
    {
        toggle = GetComponent<Toggle>();

        if(toggleType == ToggleType.DCInventoryInterval)
        {
            toggle.onValueChanged.AddListener(delegate{ SetDCInventoryIntervalFixed(); });
        }
        else if(toggleType == ToggleType.DCInventoryQuantity)
        {
            toggle.onValueChanged.AddListener(delegate{ SetDCInventoryQuantityFixed(); });
        }
    }

    // Tells StatsDataManager to set the ownedDC to isIntervalFixed (the fixed interval) to either true or false
    // If we have more DC's with UI managed by this script
    // , we can set how the passed in bool manipulates its own DC value before passing it to the dataManager
    private void SetDCInventoryIntervalFixed()
    {
        // Reads ownedDC at change time, so the flag goes to whichever DC is owned at that moment.
        if(toggle.isOn)
        {
            dataManager.ownedDC.isIntervalFixed = true;
        }
        else
        {
            dataManager.ownedDC.isIntervalFixed = false;
        }

        SetToggleTextValue();
    }
    
    // Tells StatsDataManager to set the ownedDC to isQuantityFixed (the fixed quantity) to either true or false
    // If we have more DC's with UI managed by this script
    // , we can set how the passed in bool manipulates its own DC value before passing it to the dataManager
    private void SetDCInventoryQuantityFixed()
    {
        if(toggle.isOn)
        {
            dataManager.ownedDC.isQuantityFixed = true;
        }
        else
        {
            dataManager.ownedDC.isQuantityFixed = false;
        }

        SetToggleTextValue();
    }

    // This method sets the toggle text to the checked or unchecked value
    private void SetToggleTextValue()
    {
        if(toggle.isOn)
        {
            toggleValueTextObject.text = checkmarkTextValue;
        }
        else
        {
            toggleValueTextObject.text = uncheckedTextValue;
        }
    }
}
