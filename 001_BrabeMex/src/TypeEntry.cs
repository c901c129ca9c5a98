/*
 * Pairs a type name with its label text and selection toggle.
 */
using TMPro;
using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;

public class TypeEntry : MonoBehaviour {
    public string typeName;
    public RTLTextMeshPro typeText;
    public Toggle typeToggle;
}
