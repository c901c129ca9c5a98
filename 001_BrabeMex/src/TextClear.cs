/*
 * Empties the attached TextMeshPro text when the object starts.
 */
using UnityEngine;
using TMPro;

[RequireComponent(typeof(TMP_Text))]
public class TextClear : MonoBehaviour
{
    void Start()
    {
        GetComponent<TMP_Text>().text = "";
    }
}
