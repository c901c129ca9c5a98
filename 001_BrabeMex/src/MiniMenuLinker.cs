using UnityEngine;

/// <summary>
/// The rig's link to the in-module (mini) menu that hangs from its menu parent: opens and closes
/// it, and says whether it offers the creator-space menu (set by the rig in a creator space).
/// </summary>
public class MiniMenuLinker : MonoBehaviour
{
    public bool useCreatorMenu;

    [SerializeField] private GameObject menu;

    /// <summary>
    /// Shows the menu when it is hidden and hides it when it is shown.
    /// </summary>
    public void OpenMenu()
    {
        if (menu == null)
            return;
        menu.SetActive(!menu.activeSelf);
    }
}
