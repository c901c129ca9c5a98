/*
 * Binds a scale's settings panel for size, maximum weight and unit to an AlgebraScale and keeps it
 * in step over Photon. A local change to any control first tries to take ownership of the
 * PhotonView, then snaps the value to its step and pushes it to the scale. The owner streams the
 * three control values; other clients set them without notifying listeners and reapply them to
 * their own scale. The destroy button resets the scale.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using System.Collections;

public class AlgebraScaleSettings : MonoBehaviour, IPunObservable
{
    [SerializeField]
    private AlgebraScale algebraScale;

    [SerializeField]
    public TMP_Dropdown unitDropdown;
    [SerializeField]
    public Slider sizeSlider, maxWeightSlider;

    [SerializeField]
    public TextMeshProUGUI sizeText, maxWeightText;

    [SerializeField]
    private PhotonView pView;

    [SerializeField]
    private Button destroyButton;

    void Awake()
    {
        pView = GetComponent<PhotonView>();
    }

    /// <summary>
    /// Each control has two listeners: one claims ownership and one applies the value. Remote
    /// updates set the values without raising these events.
    /// </summary>
    private void Start()
    {
        sizeSlider.onValueChanged.AddListener((float f) => { OnSliderSelected(); });
        maxWeightSlider.onValueChanged.AddListener((float f) => { OnSliderSelected(); });
        unitDropdown.onValueChanged.AddListener((int i) => { OnSliderSelected(); });

        sizeSlider.onValueChanged.AddListener((float f) => { UpdateSizeSlider(); });
        maxWeightSlider.onValueChanged.AddListener((float f) => { UpdateMaxWeightSlider(); });
        unitDropdown.onValueChanged.AddListener((int i) => { UpdateUnits(i); });

        // Applied once at start so the labels and the scale match the sliders' initial values
        // before any change.
        UpdateSizeSlider();
        UpdateMaxWeightSlider();

        destroyButton.onClick.AddListener(() => { algebraScale.ResetScale(); });
    }

    public void UpdateSizeSlider()
    {
        // Snaps down to a 10% step: a value of 0.75 becomes 75, loses 5, and is written back as
        // 0.7 with the label "70%".
        int percentageValue = (int)(sizeSlider.value * 100);
        percentageValue -= percentageValue % 10;

        sizeSlider.value = (float)percentageValue / 100f;

        sizeText.text = $"{percentageValue}%";

        algebraScale.toScale = sizeSlider.value;
        algebraScale.AdjustForScale();
    }

    public void UpdateMaxWeightSlider()
    {
        float val = maxWeightSlider.value;

        // Rounds down to a multiple of 25, so 130 becomes 125; the label pairs the value with the
        // scale's current unit.
        val -= val % 25;
        maxWeightSlider.value = val;
        maxWeightText.text = $"{maxWeightSlider.value} {algebraScale.GetUnit}";

        algebraScale.SetMaxWeight(maxWeightSlider.value);
        algebraScale.AdjustForScale();
    }

    public void UpdateUnits(int value)
    {
        // The unit is chosen by the option's label text, not its index, so the cases must match
        // the dropdown labels exactly; any other label returns early and leaves the scale's unit
        // untouched.
        string stringValue = unitDropdown.options[value].text;

        AlgebraScaleObject.Unit unit;
        switch (stringValue)
        {
            case "Ounces (oz)":
                unit = AlgebraScaleObject.Unit.oz;
                break;
            case "Pounds (lb)":
                unit = AlgebraScaleObject.Unit.lb;
                break;
            case "Tons (T)":
                unit = AlgebraScaleObject.Unit.T;
                break;
            case "Grams (g)":
                unit = AlgebraScaleObject.Unit.g;
                break;
            case "Milligrams (mg)":
                unit = AlgebraScaleObject.Unit.mg;
                break;
            case "Kilograms (kg)":
                unit = AlgebraScaleObject.Unit.kg;
                break;
            case "Earths":
                unit = AlgebraScaleObject.Unit.Earths;
                break;
            default:
                return;
        }

        algebraScale.SetUnit(unit);

        // Refreshed after the unit changes so the max-weight label shows the new unit.
        UpdateMaxWeightSlider();
    }

    public void OnSliderSelected()
    {
        // Only non-owners start a claim; the owner's changes go straight to the update listeners.
        if(!pView.IsMine)
        {
            StartCoroutine(AttemptOwnership());
        }
    }

    IEnumerator AttemptOwnership()
    {
        // Requests ownership every 0.05 s until this client holds the view; the loop has no limit,
        // so it keeps asking for as long as ownership is refused.
        while (!pView.IsMine)
        {
            pView.RequestOwnership();
            yield return new WaitForSeconds(.05f);
        }

        // Photon grants a request at once only under the Takeover option, so any other setting is
        // reported after ownership is obtained.
        if(pView.OwnershipTransfer != OwnershipOption.Takeover)
        {
            Debug.LogError($"May not work properly on {gameObject.name} because its Ownership Transfer is not set to 'Takeover'");
        }
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {
            // Written in the order max weight, size, unit index; the reading branch must take them
            // in that same order and with those types.
            stream.SendNext(maxWeightSlider.value);
            stream.SendNext(sizeSlider.value);
            stream.SendNext(unitDropdown.value);
        }
        else
        {
            float newMaxWeight = (float)stream.ReceiveNext();
            float newSize = (float)stream.ReceiveNext();
            int newUnitDropdown = (int)stream.ReceiveNext();

            if(newMaxWeight != maxWeightSlider.value)
            {
                // The value is set without raising onValueChanged, so the listeners do not claim
                // ownership on receivers.
                maxWeightSlider.SetValueWithoutNotify(newMaxWeight);
                UpdateMaxWeightSlider();
            }

            if(newSize != sizeSlider.value)
            {
                sizeSlider.SetValueWithoutNotify(newSize);
                UpdateSizeSlider();
            }
            
            if(newUnitDropdown != unitDropdown.value)
            {
                unitDropdown.SetValueWithoutNotify(newUnitDropdown);
                UpdateUnits(newUnitDropdown);
            }

            // After the checks above, all three are reapplied on every received update, so the
            // scale is re-snapped and re-adjusted even when nothing changed.
            UpdateMaxWeightSlider();
            UpdateSizeSlider();
            UpdateUnits(unitDropdown.value);
        }
    }
}
