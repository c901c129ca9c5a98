/*
 * Shows the UI window when a scan starts and hides it when the scan stops; the flag makes repeated
 * calls to either method do nothing.
 */
using UnityEngine;

public class Scannable : MonoBehaviour
{
    [SerializeField] private GameObject uiWindow;

    private float percentScanned = 0.0f;

    public bool isCurrentlyBeingScanned { get; private set; } = false;

    public void RecieveScan()
    {
        if (isCurrentlyBeingScanned == false)
        {
            isCurrentlyBeingScanned = true;
            uiWindow.SetActive(true);
        }
    }

    public void StopBeingScanned()
    {
        if (isCurrentlyBeingScanned)
        {
            isCurrentlyBeingScanned = false;
            uiWindow.SetActive(false);
        }
    }
}
