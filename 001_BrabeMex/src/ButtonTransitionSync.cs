/*
 * Keeps the colour of a set of Graphics in step with the state of the Selectable on the same
 * object, using one shared palette. The pointer handlers and an optional Toggle listener set
 * flags. Update polls interactable and the EventSystem selection to spot changes. Every change
 * calls Transition, which picks exactly one colour by a fixed priority and writes it to all
 * Graphics through SetAll. With no Selectable on the object, nothing is ever coloured.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using UnityEngine.EventSystems;


public class ButtonTransitionSync : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    [System.Serializable]
    public class ButtonTransitionColors
    {
        public Color normalColor = Color.white;
        public Color highlightedColor = new Color(245.0f / 255, 245.0f / 255, 245.0f / 255);
        public Color pressedColor = new Color(200.0f / 255, 200.0f / 255, 200.0f / 255);
        public Color selectedColor = new Color(245.0f / 255, 245.0f / 255, 245.0f / 255);
        public Color disabledColor = new Color(200.0f / 255, 200.0f / 255, 200.0f / 255, 128.0f / 255);
        public Color forceSelectedColor = new Color(245.0f / 255, 245.0f / 255, 245.0f / 255);
    }

    Selectable selectable;

    // UI Graphics affected by the button colors
    [SerializeField]
    Graphic[] graphics;

    // Button state indications
    [SerializeField]
    ButtonTransitionColors colors;
    /// <summary>
    /// Each flag feeds Transition's priority chain; selectableDisabled and selectableSelected are
    /// cached copies that Update compares against the live Selectable.
    /// </summary>
    bool pointerDown, pointerEntered, selectableDisabled, selectableSelected, forceSelected;

    void OnEnable()
    {
        // Setup button components
        if (!selectable) selectable = GetComponent<Selectable>();

        if (!selectable) return;

        // Setup toggle listener
        if (selectable is Toggle) (selectable as Toggle).onValueChanged.AddListener(ForceSelect);

        // Pointer flags are cleared on enable, so a press or hover that was cut off by disabling
        // cannot leave a stale colour.
        pointerDown = false;
        pointerEntered = false;

        Transition();
    }

    void Update()
    {
        if (!selectable) return;

        // Check if the selectable state was changed
        if (selectableDisabled == selectable.interactable)
        {
            selectableDisabled = !selectableDisabled;
            Transition();
        }

        // Check if the selectable was selected
        if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == selectable.gameObject != selectableSelected)
        {
            selectableSelected = !selectableSelected;
            Transition();
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        pointerDown = true;
        Transition();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        pointerEntered = true;
        Transition();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        pointerEntered = false;
        Transition();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        pointerDown = false;
        Transition();
    }

    public void ForceSelect(bool selected)
    {
        forceSelected = selected;
        Transition();
    }

    /// <summary>
    /// Priority order is disabled, force-selected, pressed, selected, highlighted, then normal. The
    /// first flag that is set wins, so a pressed but disabled button still shows the disabled
    /// colour.
    /// </summary>
    void Transition()
    {
        if (!selectable) return;

        if (selectableDisabled)
        {
            SetAll(colors.disabledColor);
            return;
        }

        if (forceSelected)
        {
            SetAll(colors.forceSelectedColor);
            return;
        }

        if (pointerDown)
        {
            SetAll(colors.pressedColor);
            return;
        }

        if (selectableSelected)
        {
            SetAll(colors.selectedColor);
            return;
        }

        if (pointerEntered)
        {
            SetAll(colors.highlightedColor);
            return;
        }

        SetAll(colors.normalColor);
    }

    /// <summary>
    /// Writes the same colour to every Graphic in the serialized array.
    /// </summary>
    void SetAll(Color color)
    {
        foreach (Graphic g in graphics) g.color = color;
    }
}
