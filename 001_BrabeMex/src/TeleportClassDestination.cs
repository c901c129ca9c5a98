/*
 * Turns on an optional teleport button; a missing button is skipped.
 */
using UnityEngine;

public class TeleportClassDestination : MonoBehaviour
{
    [SerializeField] private GameObject teleportButton;

    public void ActivateTeleportButton()
    {
        if(teleportButton)
        {
            teleportButton.SetActive(true);
        }
    }
}
