/*
 * Attribute for an enum field that carries an icon size, spacing and vertical offset, for any
 * PropertyDrawer that targets it.
 */
using UnityEngine;

namespace BRATAREL
{
    public class IconEnumAttribute : PropertyAttribute
    {
        public float IconSize { get; private set; }
        public float IconSpacing { get; private set; }
        public float IconVerticalOffset { get; private set; }
        /// <summary>
        /// Defaults are 32, 5 and 0. The private setters mean the values are fixed once the
        /// attribute is constructed.
        /// </summary>
        public IconEnumAttribute(float iconSize = 32f, float iconSpacing = 5f, float iconVerticalOffset = 0f)
        {
            IconSize = iconSize;
            IconSpacing = iconSpacing;
            IconVerticalOffset = iconVerticalOffset;
        }
    }
}
