/*
 * One tutorial page that exposes its name and whether it uses the video panel, and shows or hides
 * its own GameObject. Opening activates before invoking onPageOpened, and closing invokes
 * onPageClosed before deactivating, so both events run while the page is active.
 */
using UnityEngine;
using UnityEngine.Events;

public class HandTrackingTutorialPage : MonoBehaviour
{
    [Header("Page Info")]
    [SerializeField] private string pageName;
    [SerializeField] private bool hasVideo;

    [Header("Events")]
    [SerializeField] private UnityEvent onPageOpened;
    [SerializeField] private UnityEvent onPageClosed;

    public string PageName
    {
        get
        {
            return pageName;
        }
    }

    public bool HasVideo
    {
        get
        {
            return hasVideo;
        }
    }

    public void OpenPage()
    {
        gameObject.SetActive(true);
        onPageOpened?.Invoke();
    }

    public void ClosePage()
    {
        onPageClosed?.Invoke();
        gameObject.SetActive(false);
    }
}
