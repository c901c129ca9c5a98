/*
 * Makes the child "Caret" ignore raycasts each time this object is enabled.
 */
using TMPro;
using UnityEngine;

public class DisableInputFieldCaret : MonoBehaviour {
    private void OnEnable() {
        transform.Find("Caret").GetComponent<TMP_SelectionCaret>().raycastTarget = false;
    }
}
