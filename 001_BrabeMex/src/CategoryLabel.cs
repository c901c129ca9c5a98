/*
 * Pairs a category name with the text label that shows it.
 */
using TMPro;
using SELSABEX.Subtitles;
using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;

public class CategoryLabel : MonoBehaviour {
    public string categoryName;
    public RTLTextMeshPro categoryText;
}
