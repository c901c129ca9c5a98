/*
 * Sets a label from the object's name and drives a menu's vertical scale from a ValueCurve, so the
 * menu opens and closes by playing the curve forward or backward.
 */
using NaughtyAttributes;
using UnityEngine;
using TMPro;

public class LogisticsIslandMarketUI : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI tmpMarketLabel;
    [SerializeField] GameObject menuObject;
    [SerializeField] private ValueCurve valueCurve;
    bool menuIsOpen;
    public Type type;
    
    // Start is called before the first frame update
    void Start()
    {
        // A Market object has "DC" removed from its name and a DC object has "UI" removed; for
        // example, "NorthDC" of type Market becomes "North".
        string typeString = "";
        switch (type)
        {
            case Type.Market :
                typeString = "DC";
                break;
            case Type.DC:
                typeString = "UI";
                break;
            default:
                break;
        }
        tmpMarketLabel.text = gameObject.name.Replace(typeString, "");
        
        // Sets the y scale to the curve value times the current x scale; an x scale of 2 and a
        // value of 0.5 give a y scale of 1.
        valueCurve.onValueChange.AddListener((val) =>
        {
            menuObject.transform.localScale = new Vector3(menuObject.transform.localScale.x,
                val * menuObject.transform.localScale.x , menuObject.transform.localScale.z);
        });
        // The menu is made active but flattened to zero height, so it starts closed and ToggleMenu
        // can grow it.
        menuObject.gameObject.SetActive(true);
        menuObject.transform.localScale = new Vector3(menuObject.transform.localScale.x, 0, menuObject.transform.localScale.z);
    }

    /// <summary>
    /// The NaughtyAttributes Button attribute also makes this method callable from the Inspector.
    /// </summary>
    [Button]
    public void ToggleMenu()
    {
        // menuIsOpen starts false, so the first call plays the curve forward.
        menuIsOpen = !menuIsOpen;
        if (menuIsOpen)
        {
            valueCurve.PlayForward();
        }
        else
        {
            valueCurve.PlayBackward();
        }
    }

    public enum Type
    {
        Market,
        DC
    }
    
}
