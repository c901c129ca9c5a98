using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Gives an object a context menu: opening it makes a <see cref="BrabeMexContextMenu"/> from the menu
/// prefab, beside this object (or following it, at <see cref="offset"/>), built from
/// <see cref="elements"/>; closing it destroys the menu.
/// </summary>
public class BrabeMexContextMenuProvider : MonoBehaviour
{
    [SerializeField] private BrabeMexContextMenu menuPrefab;

    public string title;
    public string translationKey;
    public Texture2D icon;
    public bool follow;
    public Vector3 offset;
    public BrabeMexContextMenuElement[] elements = new BrabeMexContextMenuElement[0];

    public UnityEvent onOpen = new UnityEvent();

    private BrabeMexContextMenu menu;

    /// <summary>The open menu, or null.</summary>
    public BrabeMexContextMenu GetMenu()
    {
        return menu;
    }

    /// <summary>
    /// Opens the menu; listeners of <see cref="onOpen"/> run first, so they can still set the elements.
    /// Does nothing while it is open or this provider is disabled.
    /// </summary>
    public void OpenMenu()
    {
        if (menu || !enabled || !menuPrefab)
            return;
        onOpen.Invoke();
        menu = Instantiate(menuPrefab, transform.position + transform.rotation * offset, transform.rotation);
        menu.Init(this);
    }

    public void ForceCloseMenu()
    {
        if (!menu)
            return;
        Destroy(menu.gameObject);
        menu = null;
    }

    private void OnDisable()
    {
        ForceCloseMenu();
    }
}
