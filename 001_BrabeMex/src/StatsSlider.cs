using UnityEngine;
using NaughtyAttributes;
using UnityEngine.UI;

/// <summary>
/// Routes a slider's value, cast to int, to the data it edits according to sliderType, and can echo
/// the value in a text field.
/// </summary>
public class StatsSlider : MonoBehaviour
{
    [SerializeField] SliderType sliderType;
    [SerializeField] bool usesValueDisplay;
    [SerializeField] StatsDataManager dataManager;

    /// <summary>
    /// NaughtyAttributes only shows this field in the Inspector when usesValueDisplay is set;
    /// valueText must be assigned whenever it is set.
    /// </summary>
    [ShowIf("usesValueDisplay")]
    [SerializeField] Text valueText;

    [ShowIf("sliderType", SliderType.RMSQuantity)]
    [SerializeField] rawMaterialSupplier rawMaterialSupplier;

    Slider mainSlider;

    // Start is called before the first frame update
    void Start()
    {
        mainSlider = GetComponent<Slider>();

        // Need to save data to RMS scriptable object here
        if(sliderType == SliderType.RMSQuantity)
        {
            // The supplier number is read when the slider changes, not at Start.
            mainSlider.onValueChanged.AddListener(delegate{ SetRMSOrderQuantity((int) mainSlider.value, rawMaterialSupplier.rmsNumber); });
        }
        // Need to save data to ProductionFacility scriptable object
        else if(sliderType == SliderType.ProductionOrderInterval)
        {
            mainSlider.onValueChanged.AddListener(delegate{ SetProductionOrderInterval((int) mainSlider.value); });
        }
        // Need to save data to Owned DC
        else if(sliderType == SliderType.DCOrderInterval)
        {
            mainSlider.onValueChanged.AddListener(delegate{ SetDCOrderInterval((int) mainSlider.value); });
        }
        // Need to save data to Owned DC
        else if(sliderType == SliderType.DCOrderQuantity)
        {
            mainSlider.onValueChanged.AddListener(delegate{ SetDCOrderQuantity((int) mainSlider.value); });
        }
    }

    private void SetRMSOrderQuantity(int orderQuantity, int rmsNum)
    {
        dataManager.SetRMSOrderQuantity(orderQuantity, rmsNum);

        // Updates text if the one associated with this slider if has one
        if(usesValueDisplay)
        {
            UpdateValueText();
        }
    }

    // Tells StatsDataManager to set the order interval for the ProductionFacility
    private void SetProductionOrderInterval(int interval)
    {
        dataManager.SetProductionFacilityOrderInterval(interval);

        // Updates text if the one associated with this slider if has one
        if(usesValueDisplay)
        {
            UpdateValueText();
        }
    }

    // Tells StatsDataManager to set the ownedDC order interval
    // If we have more DC's with UI managed by this script
    // , we can set how the passed in ints manipulates its own DC value before passing it to the dataManager
    private void SetDCOrderInterval(int interval)
    {
        // ownedDC is read on every change, so after a DC purchase this edits the new DC.
        dataManager.ownedDC.orderInterval = interval;
    
        // Updates text if the one associated with this slider if has one
        if(usesValueDisplay)
        {
            UpdateValueText();
        }
    }
    
    // Tells StatsDataManager to set the ownedDC order quantity
    // If we have more DC's with UI managed by this script
    // , we can set how the passed in ints manipulates its own DC value before passing it to the dataManager
    private void SetDCOrderQuantity(int quantity)
    {
        dataManager.ownedDC.orderQuantity = quantity;
    
        // Updates text if the one associated with this slider if has one
        if(usesValueDisplay)
        {
            UpdateValueText();
        }
    }

    // This method sets the value text to the slider's current value
    private void UpdateValueText()
    {
        // Shows the raw float value, not the int passed on to the data.
        valueText.text = mainSlider.value.ToString();
    }
}
