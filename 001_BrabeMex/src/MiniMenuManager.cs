using UnityEngine;

/// <summary>
/// The in-module (mini) menu's manager, held by that menu (<see cref="VXRLMenu.NonLobby"/>).
/// <see cref="initialized"/> tells waiting menu parts that it is up; <see cref="useCreatorMenu"/> says
/// whether the menu offers the creator-space spawn menu.
/// </summary>
public class MiniMenuManager : MonoBehaviour
{
    public bool initialized { get; private set; }
    public bool useCreatorMenu;

    private void Awake()
    {
        initialized = true;
    }
}
