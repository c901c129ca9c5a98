using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Gives an object a context menu: clicking it opens a BrabeMexContextMenu built from these
/// elements beside the object, and clicking again closes it. While the provider is disabled it
/// does not open.
/// </summary>
public class BrabeMexContextMenuProvider : MonoBehaviour, IPointerClickHandler
{
    [SerializeField] private BrabeMexContextMenu menuPrefab;

    public string title;
    public string translationKey;
    public Texture icon;
    /// <summary>Keeps the menu beside the object, on the viewer's side, as either moves.</summary>
    public bool follow;
    public Vector3 offset;
    public BrabeMexContextMenuElement[] elements = new BrabeMexContextMenuElement[0];
    public UnityEvent onOpen = new UnityEvent();

    private BrabeMexContextMenu _menu;

    /// <summary>
    /// The menu of this provider, built (closed) from the current elements if it does not exist.
    /// </summary>
    public BrabeMexContextMenu GetMenu()
    {
        if (_menu) return _menu;
        _menu = Instantiate(menuPrefab, transform.position + transform.rotation * offset, transform.rotation);
        _menu.gameObject.SetActive(false);
        _menu.Init(this);
        return _menu;
    }

    public void OpenMenu()
    {
        GetMenu().gameObject.SetActive(true);
        onOpen.Invoke();
    }

    /// <summary>
    /// Closes the menu; the next opening builds it again from the elements as they are then.
    /// </summary>
    public void ForceCloseMenu()
    {
        if (_menu) Destroy(_menu.gameObject);
        _menu = null;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (_menu && _menu.gameObject.activeSelf) ForceCloseMenu();
        else OpenMenu();
    }

    private void OnDisable()
    {
        ForceCloseMenu();
    }
}
