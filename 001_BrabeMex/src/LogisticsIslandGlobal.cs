/*
 * Puts a name label on every Market in the scene at startup: each one gets an instance of
 * marketLabelPrefab parented to it, one unit up on local Y, showing the market's GameObject name.
 */
using TMPro;
using UnityEngine;

public class LogisticsIslandGlobal : MonoBehaviour
{
    public GameObject marketLabelPrefab;
    public GameObject distributorLabelPrefab;

    void Awake()
    {  
    }

    void Start()
    {
        CreateMarketLabels();
    }

    void CreateMarketLabels()
    {
        var markets = FindObjectsByType(typeof(Market), FindObjectsSortMode.None) as Market[];
        
        foreach (var m in markets)
        {
            var label = Instantiate(marketLabelPrefab, m.transform);
            label.transform.localPosition = new Vector3(0, 1, 0);
            label.GetComponentInChildren<TextMeshProUGUI>().text = m.gameObject.name;
        }
    }

}
