/*
 * Page that a tablet opens and closes by PageID, toggling an optional UI root and firing open and
 * close UnityEvents; subclasses override HandlePageEvent to react to tablet events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class BaseTabletPage :MonoBehaviour
{

    [Header("Page Settings")] [SerializeField]
    private string pageID;
    [Header("Events")]
    public UnityEvent OnPageOpened;
    public UnityEvent OnPageClosed;

    //UI Parent
    [SerializeField] protected GameObject pageUIParent;
    protected Dictionary<string, Action<object>> eventHandlers = new Dictionary<string, Action<object>>();

    public string PageID => pageID;
    public bool IsPageOpen { get => isPageOpen; private set => isPageOpen = value; }
    private bool isPageOpen;

    public virtual void OpenPage()
    {
        // The IsPageOpen guard makes repeated calls fire OnPageOpened only once per opening; the
        // event fires before the UI root is shown.
        if(!IsPageOpen)
        {
            OnPageOpened?.Invoke();
            if (pageUIParent != null)
            {
                pageUIParent.SetActive(true);
            }

            IsPageOpen = true;
        }
    }

    public virtual void ClosePage()
    {
        if (IsPageOpen)
        {
            OnPageClosed?.Invoke();
            if(pageUIParent != null)
            {
                pageUIParent.SetActive(false);
            }

            IsPageOpen = false;
        }
    }

    /// <summary>
    /// Empty by default, so pages that don't override it ignore every event.
    /// </summary>
    public virtual void HandlePageEvent(BaseTabletEvent pageEvent)
    {
       
    }
}
