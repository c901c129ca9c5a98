/*
 * Abstract sidebar entry: Awake routes button clicks to the subclass's OnClick, OnDestroy removes
 * that listener, and both highlight hooks default to doing nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class LVESidebarEntryBase : MonoBehaviour
{
    public Button button;

    protected virtual void Awake()
    {
        button.onClick.AddListener(OnClick);
    }

    protected virtual void OnDestroy()
    {
        if (button != null)
        {
            button.onClick.RemoveListener(OnClick);
        }
    }

    protected abstract void OnClick();
    public virtual void Highlight() { }
    public virtual void Unhighlight() { }
}
