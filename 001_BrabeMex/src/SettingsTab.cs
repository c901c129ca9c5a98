/*
 * Shows or hides a tab's selected icon and its content panel together.
 */
using UnityEngine;

public class SettingsTab : MonoBehaviour
{
    [SerializeField]
    private GameObject selectedIcon;
    [SerializeField]
    private GameObject content;

    public void SelectOrDeselect(bool select)
    {
        selectedIcon.SetActive(select);
        content.SetActive(select);
    }
}
