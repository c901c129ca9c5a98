/*
 * A UI cell owned by one SLContainerUI tab. Resizing it makes that tab rearrange, and shrinking it
 * also rearranges the previous tab.
 */
using UnityEngine;
using UnityEngine.UI;

public class SLCellUI : MonoBehaviour
{
    public string cellName;
    public SLContainerUI tab;
    public RectTransform rect;
    [HideInInspector] public Button button;

    private void Awake()
    {
        button = GetComponent<Button>();
    }
    // Update is called once per frame
    void Update()
    {
        
    }

    public void ChangeSize(float shiftX, float shiftY, bool shrink)
    {
        if (rect != null)
            rect.sizeDelta = new Vector2(rect.rect.width + shiftX, rect.rect.height + shiftY);
        if(shrink)
        {
            // The previous tab may now have room, and its rearrangement can pull cells back from
            // this tab.
            SLContainerUI prevTab = tab.master.GetPrevTab(tab);
            if (prevTab != null)
                prevTab.UpdateArrangement();
        }
        tab.UpdateArrangement();
    }
}
