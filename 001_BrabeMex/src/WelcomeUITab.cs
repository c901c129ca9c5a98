/*
 * A UI tab that, on pointer down, notifies listeners through a delegate and a UnityEvent and can
 * slide into a partner tab's place. SelectTab and DeselectTab show or hide the tab's page.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class WelcomeUITab : MonoBehaviour, IPointerDownHandler
{
    public delegate void PointerDownDelegate(WelcomeUITab tab);
    
    public PointerDownDelegate OnClickTab;

    public UnityEvent OnClickEvent;
    private Button button;
    public bool swapsWithOtherTab;
    [ShowIf("swapsWithOtherTab"), SerializeField]
    private WelcomeUITab tabToSwapWith;
    [SerializeField]
    private GameObject associatedPage;
    
    
    private bool wasClickedSwapOnly;

    private void Start()
    {
        button = GetComponent<Button>();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Buttons are disabled while a swap runs, so a press during a swap still fires both
        // callbacks but starts no new swap.
        if (swapsWithOtherTab && button.enabled == true)
        {
            OnClickTab?.Invoke(this);
            OnClickEvent.Invoke();
            if (swapsWithOtherTab)
            {
                wasClickedSwapOnly = true;
                SwapTabs();
            }

        }
        else
        {
            OnClickTab?.Invoke(this);
            OnClickEvent.Invoke();

        }
    }

    public void SelectTab()
    {
        associatedPage.SetActive(true);

    }

    public void DeselectTab(){
        associatedPage.SetActive(false);
    }

    public void SwapTabs(){
        button.enabled = false;
        tabToSwapWith.button.enabled = false;
        var targetPosition = tabToSwapWith.transform.localPosition;
        LeanTween.moveLocal(gameObject, targetPosition, 1f).setEase(LeanTweenType.easeOutQuint);
        // The clicked tab has wasClickedSwapOnly set, so it starts its partner's swap. The
        // partner, with the flag false, instead re-enables both buttons after 1 second, the same
        // length as the tween.
        if(wasClickedSwapOnly == true)
        {
            tabToSwapWith.SwapTabs();
            wasClickedSwapOnly = false;
        }
        else
        {
            LeanTween.delayedCall(1f, () => {
                EnableButtons(tabToSwapWith);
            });

        }
    }

    private void EnableButtons(WelcomeUITab otherTab){
        button.enabled = true;
        otherTab.button.enabled = true;
    }
}
