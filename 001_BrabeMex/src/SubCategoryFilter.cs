/*
 * Holds a sub-category's name together with its label text and its toggle.
 */
using TMPro;
using SELSABEX.Subtitles;
using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;

public class SubCategoryFilter : MonoBehaviour {
    public string subCategoryName;
    public RTLTextMeshPro subCategoryText;
    public Toggle subCategoryToggle;
}
