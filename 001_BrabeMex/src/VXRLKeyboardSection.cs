/*
 * Holds references to one keyboard section's images, layout parts and key template, and finds and
 * caches its own Image the first time it is read.
 */
using UnityEngine;
using UnityEngine.UI;

public class VXRLKeyboardSection : MonoBehaviour
{
    #region Caching

    private Image _image;
    public Image image
    {
        get
        {
            if (!_image)
            {
                _image = GetComponent<Image>();
            }

            return _image;
        }
    }

    #endregion


    public Image loading;
    public Image border;
    public RectTransform rectTransform;
    public RectTransform content;
    public HorizontalLayoutGroup row;
    public VXRLKeyboardKey key;
    public bool beginDisabled = false;
}
