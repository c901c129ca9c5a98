using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Groups value cells under a name inside a table.
/// </summary>
public class SLCategoryUI : MonoBehaviour
{
    public string categoryName;
    public SLTableUI table;
    public List<SLValueUI> values;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
