// Stands in for RTLTMPro's RTLTextMeshPro and RTLTextMeshPro3D: TextMeshPro text for right-to-left scripts; the shaping options are kept as set.
using TMPro;
using UnityEngine;

namespace RTLTMPro
{
    /// <summary>
    /// Text set on this component is stored unchanged, while RTLTMPro's component reshapes and
    /// reorders it for right-to-left display.
    /// </summary>
    public class RTLTextMeshPro : TextMeshProUGUI
    {
        [SerializeField] bool farsi;
        [SerializeField] bool fixTags;
        [SerializeField] bool preserveNumbers;
        [SerializeField] bool forceFix;

        public bool Farsi { get { return farsi; } set { farsi = value; } }
        public bool FixTags { get { return fixTags; } set { fixTags = value; } }
        public bool PreserveNumbers { get { return preserveNumbers; } set { preserveNumbers = value; } }
        public bool ForceFix { get { return forceFix; } set { forceFix = value; } }
    }

    public class RTLTextMeshPro3D : TextMeshPro
    {
        [SerializeField] bool farsi;
        [SerializeField] bool fixTags;
        [SerializeField] bool preserveNumbers;

        public bool Farsi { get { return farsi; } set { farsi = value; } }
        public bool FixTags { get { return fixTags; } set { fixTags = value; } }
        public bool PreserveNumbers { get { return preserveNumbers; } set { preserveNumbers = value; } }
    }
}
