/*
 * Clicking a subject shows or hides its child container and forces layout rebuilds so the scroll
 * content height matches. It also spins the dropdown arrow half a turn.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ReportEntrySubject : MonoBehaviour
{
    #region References

    [SerializeField] private GameObject subjectChildrenContainer;
    [SerializeField] private GameObject content;

    Button button;
    [SerializeField] private Image dropdownArrow;

    #endregion

    private bool isExpanded;

    private void Awake()
    {
        button = this.GetComponent<Button>();
    }

    public void ClickSubject()
    {
        isExpanded = !isExpanded;
        subjectChildrenContainer.SetActive(isExpanded);

        //for some reason we need to do this for the scroll area to really drag in the correct height
        LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
        LayoutRebuilder.ForceRebuildLayoutImmediate(content.GetComponent<RectTransform>());


        PlayDropdownAnim();
    }

    public void PlayDropdownAnim()
    {
        // The button stays disabled until the 0.1 second spin completes, and any running arrow
        // tween is cancelled first.
        button.interactable = false;
        LeanTween.cancel(dropdownArrow.gameObject);
        LeanTween.rotateAroundLocal(dropdownArrow.gameObject, Vector3.forward, 180f, 0.1f).setOnComplete(delegate { button.interactable = true; });
    }

}
