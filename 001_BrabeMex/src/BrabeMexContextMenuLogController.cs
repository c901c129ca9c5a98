/*
 * Displays text passed to SetText, resetting the scrollbar to zero, and disconnects from its
 * Provider when destroyed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BrabeMexContextMenuLogController : MonoBehaviour
{
    public TextMeshProUGUI text;
    public Scrollbar scrollbar;
    public ILogProvider Provider;

    public void SetText(string textIn)
    {
        text.text = textIn;
        scrollbar.value = 0f;
    }

    private void OnDestroy()
    {
        Provider.ConnectLogger(null);
    }
}
