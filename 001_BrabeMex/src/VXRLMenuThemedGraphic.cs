/*
 * Holds inspector-set theme variants for one UI element. GraphicType chooses between an Image with
 * per-theme sprite and color, or a TextMeshProUGUI with per-theme color and markup strings.
 * NaughtyAttributes' ShowIf uses the two bool properties to show only the fields for the chosen
 * type.
 */
using UnityEngine;
using UnityEngine.UI;
using NaughtyAttributes;
using TMPro;

public class VXRLMenuThemedGraphic : MonoBehaviour
{
    public enum GraphicType
    {
        /// <summary>
        /// With None, ShowIf hides both field groups.
        /// </summary>
        None,
        Image,
        Text
    }

    /// <summary>
    /// Marked Serializable, so Unity serializes arrays of this struct from the
    /// inspector.
    /// </summary>
    [System.Serializable]
    public struct ThemedImage
    {
        public string themeName;
        public Sprite sprite;
        public Color color;
    }

    [System.Serializable]
    public struct ThemedText
    {
        public string themeName;
        public Color color;
        public string markupStart;
        public string markupEnd;
    }

    [SerializeField] private GraphicType graphicType;
    [SerializeField, ShowIf("ImgSelected")] private Image image;
    [SerializeField, ShowIf("ImgSelected")] private ThemedImage[] themedImages;
    [SerializeField, ShowIf("TxtSelected")] private TextMeshProUGUI text;
    [SerializeField, ShowIf("TxtSelected")] private ThemedText[] themedTexts;

    /// <summary>
    /// ShowIf finds these properties by the name strings given in the attributes, so renaming one
    /// means updating those strings too.
    /// </summary>
    bool ImgSelected => graphicType == GraphicType.Image;
    bool TxtSelected => graphicType == GraphicType.Text;
}
