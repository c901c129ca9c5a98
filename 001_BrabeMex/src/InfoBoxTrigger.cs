/*
 * Pops an info box in and out with LeanTween scale tweens and can show highlight objects while it
 * is open. Start records the box's authored scale as the open size, then collapses it to zero and
 * hides it, so PopUp has to come after Start.
 */
using NaughtyAttributes;
using UnityEngine;

public class InfoBoxTrigger : MonoBehaviour
{
    [SerializeField] private GameObject info_box;
    [SerializeField] private GameObject highlights;
    [SerializeField] private LeanTweenType ease_in;
    [SerializeField] private LeanTweenType ease_out;
    [SerializeField] private float time;

    private Vector3 scale_up_to;
    private Vector3 scale_down_to;

    [SerializeField] private bool hasHighlight;
    private bool highlightIsActive;

    /// <summary>
    /// Inspector button from NaughtyAttributes for trying the pop-up in Play mode.
    /// </summary>
    [Button]
    private void PopUpTest()
    {
        info_box.SetActive(true);
        PopUp();
    }


    void Start()
    {
        info_box.SetActive(false);
        scale_up_to = info_box.transform.localScale;
        scale_down_to = new Vector3(0f, 0f, 0f);

        info_box.transform.localScale = scale_down_to;
    }

    public void PopUp()
    {
        highlightIsActive = true;
        ToggleHighlight();
        info_box.SetActive(true);
        LeanTween.scale(info_box, scale_up_to, time).setEase(ease_in);
    }

    public void Shrink()
    {
        highlightIsActive = false;
        ToggleHighlight();

        // The box is deactivated only when the shrink tween completes, so it stays visible while
        // it scales down.
        LeanTween.scale(info_box, scale_down_to, time).setEase(ease_out).setOnComplete(() => 
        {
            info_box.SetActive(false);
        });
    }

    private void ToggleHighlight()
    {
        if (hasHighlight)
        {
            // Highlights follow highlightIsActive only when hasHighlight is set; otherwise they
            // are left as they are.
            highlights.SetActive(highlightIsActive);
        }
    }

}
