/*
 * Drives one top-level sidebar entry and its child entries. A click on the entry's button, a
 * ProxyClick call or a child's highlight request all end in RequestHighlightChild. That method
 * only raises OnPageOpenRequest with this entry and the chosen child; nothing changes on screen
 * until a subscriber calls OpenChild or Close. OpenChild highlights this entry and shows only the
 * target child's page, while Close hides every child page and removes all highlights.
 */
using UnityEngine;
using UnityEngine.UI;

public class LVESidebarEntry : LVESidebarEntryBase
{
    [SerializeField]
    private Image sideCircle;
    [SerializeField]
    private GameObject highlightBackground;

    [SerializeField]
    private GameObject subEntriesParent;
    [SerializeField]
    private LVEChildSidebarEntry[] childSubEntries;

    /// <summary>
    /// Highlight and default colours for the side circle, swapped by Highlight and Unhighlight.
    /// </summary>
    private readonly Color circleHighlightColor = new Color(0.1333333f, 0.3529412f, 0.5686275f);
    private readonly Color circleDefaultColor = new Color(0.227451f, 0.254902f, 0.2862745f);

    /// <summary>
    /// Passes the parent entry and the child whose page should open, so one listener can handle
    /// requests from several entries.
    /// </summary>
    public delegate void OnPageOpenRequestDelegate(LVESidebarEntry me, LVEChildSidebarEntry childToOpen);

    public event OnPageOpenRequestDelegate OnPageOpenRequest;

    public LVEChildSidebarEntry[] ChildEntries => childSubEntries;

    protected override void Awake()
    {
        // Calling base first keeps the button wired to OnClick.
        base.Awake();

        if (childSubEntries == null)
        {
            return;
        }

        foreach (var c in childSubEntries)
        {
            if (c != null)
            {
                // Child requests go through RequestHighlightChild, so they raise the same event as
                // a click on this entry.
                c.OnHighlightRequest += RequestHighlightChild;
            }
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (childSubEntries == null)
        {
            return;
        }

        foreach (var c in childSubEntries)
        {
            if (c != null)
            {
                c.OnHighlightRequest -= RequestHighlightChild;
            }
        }
    }

    /// <summary>
    /// Returns the first non-null child with a Page, in array order; returns null for a missing
    /// array or when no child has a page.
    /// </summary>
    public LVEChildSidebarEntry GetFirstValidChild()
    {
        if (childSubEntries == null)
        {
            return null;
        }

        foreach (var c in childSubEntries)
        {
            if (c != null && c.Page != null)
            {
                return c;
            }
        }

        return null;
    }

    /// <summary>
    /// Public route into the protected click path, so other code can act as if the button had been
    /// pressed.
    /// </summary>
    public void ProxyClick()
    {
        OnClick();
    }

    protected override void OnClick()
    {
        var first = GetFirstValidChild();

        // When no child has a page, the click has no effect at all.
        if (first == null)
        {
            return;
        }

        RequestHighlightChild(first);
    }

    private void RequestHighlightChild(LVEChildSidebarEntry child)
    {
        // Page-less children are filtered out here, so the event is never raised for a child with
        // nothing to show.
        if (child == null || child.Page == null)
        {
            return;
        }

        OnPageOpenRequest?.Invoke(this, child);
    }

    public void OpenChild(LVEChildSidebarEntry childToOpen)
    {
        Highlight();

        if (childSubEntries == null)
        {
            return;
        }

        // If childToOpen is null or not in the array, every child is unhighlighted and every page
        // hidden, while this entry stays highlighted.
        foreach (var c in childSubEntries)
        {
            if (c == null)
            {
                continue;
            }

            bool isTarget = c == childToOpen;

            if (isTarget)
            {
                c.Highlight();
            }
            else
            {
                c.Unhighlight();
            }

            if (c.Page != null)
            {
                c.Page.gameObject.SetActive(isTarget);
            }
        }
    }

    public void Close()
    {
        Unhighlight();

        if (childSubEntries == null)
        {
            return;
        }

        foreach (var c in childSubEntries)
        {
            if (c == null)
            {
                continue;
            }

            c.Unhighlight();

            if (c.Page != null)
            {
                c.Page.gameObject.SetActive(false);
            }
        }
    }

    public override void Highlight()
    {
        if (sideCircle != null)
        {
            sideCircle.color = circleHighlightColor;
        }

        // Activating subEntriesParent is what reveals the child list when this entry opens.
        if (subEntriesParent != null)
        {
            subEntriesParent.SetActive(true);
        }
        
        if(highlightBackground != null)
        {
            highlightBackground.SetActive(true);
        }
    }
    
    public override void Unhighlight()
    {
        if (sideCircle != null)
        {
            sideCircle.color = circleDefaultColor;
        }

        if (subEntriesParent != null)
        {
            subEntriesParent.SetActive(false);
        }
        
        if(highlightBackground != null)
        {
            highlightBackground.SetActive(false);
        }
    }
}
