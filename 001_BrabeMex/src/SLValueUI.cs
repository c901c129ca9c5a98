/*
 * Shows one table entry by resolving its column's field on the row's data object and writing it,
 * with optional units, into a Text each frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class SLValueUI : MonoBehaviour
{
    public SLRowUI row;
    public SLColumnUI column;
    public Text text;

    private SLDataField dataField;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    public void GetDataField()
    {
        dataField = row.dataObject.GetDataField(column.fieldName);
    }

    // Update is called once per frame
    void Update()
    {
        // The field is resolved lazily. If no data field exists, one is looked up. If the field is
        // not loaded yet, it is fetched. Text is written only once both exist.
        if (dataField != null && dataField.field != null)
        {
            var dataString = dataField.GetFieldInfo();
            if (column.units != "")
            {
                dataString += " " + column.units;
            }
            text.text = dataString;
        }
        else if (dataField != null)
        {
            dataField.GetField();
        }
        else
        {
            GetDataField();
        }
    }
}
