/*
 * Shows a tutorial window filled with an ActivityText's text, and hides it again, clearing the
 * text on close.
 */
using TMPro;
using UnityEngine;

public class CadaverTutorial : MonoBehaviour
{
    [SerializeField] private GameObject topWindow;
    [SerializeField] private TextMeshProUGUI text;

    public void SetText(ActivityText actText)
    {
        text.text = actText.text;
        topWindow.SetActive(true);
    }

    public void CloseWindow()
    {
        topWindow.SetActive(false);
        text.text = "";
    }
}
