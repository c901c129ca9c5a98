/*
 * UI references that a single inventory list entry fills in.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryThumb : MonoBehaviour
{
    public TextMeshProUGUI title;
    public RawImage image;
    public Button button;
}
