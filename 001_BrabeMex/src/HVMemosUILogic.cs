/*
 * Runs a two-tab switcher between a voice tab and a text tab, where each TabElement bundles a
 * tab's transform, colours and the page it shows. Start makes the voice tab active at the left
 * slot and the text tab inactive at the right. The public switch methods call TrySwitch, which
 * restyles both tabs, swaps the pages at once, plays a sound and then animates. The chosen tab
 * grows, then moves left while shrinking back as the other tab moves right. isSwitching and
 * currentTab change only when the last tween finishes, so calls made during an animation, or for
 * the tab already active, are ignored.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;


[System.Serializable]
public class TabElement
{
    public RectTransform tabRect;
    public Image background;
    public TMP_Text label;
    public GameObject associatedPage;
}

public class HVMemosUILogic : MonoBehaviour
{
    [Header("Tabs")]
    [SerializeField] private TabElement voiceTab;
    [SerializeField] private TabElement textTab;

    [Header("Positions")]
    [SerializeField] private Transform leftTabPos;
    [SerializeField] private Transform rightTabPos;

    [Header("Animation")]
    [SerializeField] private float scaleUp = 1.15f;
    [SerializeField] private float scaleDuration = 0.15f;
    [SerializeField] private float moveDuration = 0.2f;

    [Header("Colors")]
    [SerializeField] private Color activeTabColor = Color.white;
    [SerializeField] private Color inactiveTabColor = new Color(0.88f, 0.88f, 0.88f, 0.31f);
    [SerializeField] private Color activeTextColor = Color.black;
    [SerializeField] private Color inactiveTextColor = new Color(0.25f, 0.25f, 0.25f);


    [Header("Audio")]
    [SerializeField] private AudioSource switchTabSound;

    private TabElement currentTab;
    private TabElement otherTab;
    /// <summary>
    /// Taken from the voice tab in Start and used as the resting scale for both tabs; a scaleUp of
    /// 1.15 grows the tab 15 percent above it.
    /// </summary>
    private Vector3 originalScale;
    private bool isSwitching = false;

    public void SwitchToVoiceTab()
    {
        TrySwitch(voiceTab, textTab);
    }

    public void SwitchToTextTab()
    {
        TrySwitch(textTab, voiceTab);
    }

    private void Start()
    {
        currentTab = voiceTab;
        otherTab = textTab;
        originalScale = currentTab.tabRect.localScale;

        // Init visuals
        SetTabVisual(currentTab, true);
        SetTabVisual(otherTab, false);

        // Init pages
        currentTab.associatedPage.SetActive(true);
        otherTab.associatedPage.SetActive(false);

        // Init positions
        currentTab.tabRect.position = leftTabPos.position;
        otherTab.tabRect.position = rightTabPos.position;
    }

    private void TrySwitch(TabElement toActivate, TabElement toDeactivate)
    {
        // isSwitching is cleared only in the final tween callback, so with the defaults any switch
        // requested during the roughly 0.35 s animation (0.15 s grow plus 0.2 s move) is dropped,
        // not queued.
        if (isSwitching || toActivate == currentTab)
            return;

        isSwitching = true;

        // Update visuals
        SetTabVisual(toActivate, true);
        SetTabVisual(toDeactivate, false);

        // Enable/disable pages
        toActivate.associatedPage.SetActive(true);
        toDeactivate.associatedPage.SetActive(false);

        // Animate
        switchTabSound?.Play();

        // The move and shrink-back start only after the grow tween completes, and the references
        // update in the deactivated tab's move callback, which is the last step.
        LeanTween.scale(toActivate.tabRect.gameObject, originalScale * scaleUp, scaleDuration).setEaseOutQuad()
            .setOnComplete(() =>
            {
                LeanTween.move(toActivate.tabRect.gameObject, leftTabPos.position, moveDuration).setEaseInOutQuad();
                LeanTween.scale(toActivate.tabRect.gameObject, originalScale, moveDuration).setEaseInOutQuad();

                LeanTween.move(toDeactivate.tabRect.gameObject, rightTabPos.position, moveDuration).setEaseInOutQuad()
                    .setOnComplete(() =>
                    {
                        // Update references
                        currentTab = toActivate;
                        otherTab = toDeactivate;
                        isSwitching = false;
                    });
            });

        // Moves the activated tab's parent to the end of its sibling list, so it is drawn over the
        // other tab.
        toActivate.tabRect.transform.parent.SetAsLastSibling();
    }

    private void SetTabVisual(TabElement tab, bool isActive)
    {
        tab.background.color = isActive ? activeTabColor : inactiveTabColor;
        tab.label.color = isActive ? activeTextColor : inactiveTextColor;
    }
}
