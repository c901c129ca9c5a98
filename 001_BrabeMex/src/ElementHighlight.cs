/*
 * Tints a set of TextMeshPro texts and UI images while the pointer hovers over this object, and
 * puts their colors back on exit or press. Start records each element's color into arrays that
 * share indices with the element arrays. The enter handler writes the two highlight colors, and
 * the exit and down handlers write the recorded colors back. Text colors go through
 * SetTextColorSafely, which briefly disables an enabled RTLTextMeshPro component on the same
 * object around the change, while images are set directly. Null arrays and null slots are skipped
 * in every handler.
 */
using RTLTMPro;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ElementHighlight : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
{
    // Separate color settings
    [Header("Highlight Colors")]
    [SerializeField] private Color textHighlightColor = Color.yellow;
    [SerializeField] private Color imageHighlightColor = Color.yellow;

    // Arrays for multiple references
    [Header("Text References")]
    [SerializeField] private TextMeshProUGUI[] textElements;

    [Header("Image References")]
    [SerializeField] private Image[] imageElements;

    // Original colors storage
    private Color[] originalTextColors;
    private Color[] originalImageColors;

    private void Start()
    {
        // Initialize original text colors
        if (textElements != null)
        {
            originalTextColors = new Color[textElements.Length];
            for (int i = 0; i < textElements.Length; i++)
            {
                // A null slot keeps the default Color at its index; it is never read, because
                // every handler skips the same null slot.
                if (textElements[i] != null)
                {
                    originalTextColors[i] = textElements[i].color;
                }
            }
        }

        // Initialize original image colors
        if (imageElements != null)
        {
            originalImageColors = new Color[imageElements.Length];
            for (int i = 0; i < imageElements.Length; i++)
            {
                if (imageElements[i] != null)
                {
                    originalImageColors[i] = imageElements[i].color;
                }
            }
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Highlight all text elements with text color
        if (textElements != null)
        {
            for (int i = 0; i < textElements.Length; i++)
            {
                if (textElements[i] != null)
                {
                    SetTextColorSafely(textElements[i], textHighlightColor);
                }
            }
        }

        // Highlight all image elements with image color
        if (imageElements != null)
        {
            for (int i = 0; i < imageElements.Length; i++)
            {
                if (imageElements[i] != null)
                {
                    imageElements[i].color = imageHighlightColor;
                }
            }
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Restore original text colors
        if (textElements != null)
        {
            for (int i = 0; i < textElements.Length; i++)
            {
                if (textElements[i] != null)
                {
                    // Relies on Start having filled originalTextColors with the same length as
                    // textElements; an element array grown at runtime would index past the end of
                    // the stored colors.
                    SetTextColorSafely(textElements[i], originalTextColors[i]);
                }
            }
        }

        // Restore original image colors
        if (imageElements != null)
        {
            for (int i = 0; i < imageElements.Length; i++)
            {
                if (imageElements[i] != null)
                {
                    imageElements[i].color = originalImageColors[i];
                }
            }
        }
    }

    /// <summary>
    /// Same restore as OnPointerExit, so a press clears the highlight while the pointer is still
    /// over the object; it returns only after the pointer leaves and re-enters.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        // Restore original text colors on click
        if (textElements != null)
        {
            for (int i = 0; i < textElements.Length; i++)
            {
                if (textElements[i] != null)
                {
                    SetTextColorSafely(textElements[i], originalTextColors[i]);
                }
            }
        }

        // Restore original image colors on click
        if (imageElements != null)
        {
            for (int i = 0; i < imageElements.Length; i++)
            {
                if (imageElements[i] != null)
                {
                    imageElements[i].color = originalImageColors[i];
                }
            }
        }
    }

    private void SetTextColorSafely(TextMeshProUGUI textComponent, Color newColor)
    {
        if (textComponent == null) return;

        // Check if this is an RTLTextMeshPro component
        bool isRTLText = IsRTLTextMeshProComponent(textComponent);

        if (isRTLText)
        {
            // Temporarily disable the RTL component to prevent re-rendering
            RTLTextMeshPro rtlComponent = textComponent.GetComponent<RTLTextMeshPro>();
            bool wasEnabled = false;

            if (rtlComponent != null)
            {
                wasEnabled = rtlComponent.enabled;
                // Only an enabled component is toggled, so one that was disabled beforehand stays
                // disabled afterwards.
                if (wasEnabled)
                {
                    rtlComponent.enabled = false;
                }
            }

            // Set the color
            textComponent.color = newColor;

            // Re-enable the RTL component if it was enabled
            if (rtlComponent != null && wasEnabled)
            {
                rtlComponent.enabled = true;
            }
        }
        else
        {
            // For regular TextMeshProUGUI, just set the color directly
            textComponent.color = newColor;
        }
    }

    private bool IsRTLTextMeshProComponent(TextMeshProUGUI textComponent)
    {
        // Uses the runtime type, so a subclass of TextMeshProUGUI is judged by its own name and
        // properties.
        System.Type componentType = textComponent.GetType();

        // Method 1: Check type name
        if (componentType.Name.Contains("RTL") || componentType.Name.Contains("RTLTextMeshPro"))
        {
            return true;
        }

        // Method 2: Check for all RTL-specific properties
        var originalTextProperty = componentType.GetProperty("originalText");
        var farsiProperty = componentType.GetProperty("farsi");
        var preserveNumbersProperty = componentType.GetProperty("preserveNumbers");

        if (originalTextProperty != null && farsiProperty != null && preserveNumbersProperty != null)
        {
            return true;
        }

        return false;
    }

    private void Update()
    {
    }
}
