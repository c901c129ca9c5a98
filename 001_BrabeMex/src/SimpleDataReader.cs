/*
 * Formats values read by reflection from public fields. UpdateText fills a template, replacing
 * <field0>, <field1> and so on with the matching entry of fieldNames, read from a component found
 * by name in Start. SLTableIndefiniteUI also calls GetValueString for each cell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class SimpleDataReader : MonoBehaviour
{
    public TextMeshProUGUI textMesh;
    public string outputTextTemplate;

    public GameObject targetGameObject;
    private Component component;
    public string componentName;

    public List<string> fieldNames;
    
    void Start()
    {
        component = targetGameObject.GetComponent(componentName);
    }

    void Update()
    {
        
    }

    public void UpdateText()
    {
        var outputText = outputTextTemplate;
        for (int i = 0; i < fieldNames.Count; i++)
        {
            var str = GetValueString(fieldNames[i], component);
            outputText = outputText.Replace("<field" + i + ">", str);
        }
        textMesh.text = outputText;
    }

    public static string GetValueString(string fieldName, object obj)
    {
        // Dotted paths recurse one field at a time: a.b.c reads field a, then resolves b.c on that
        // value.
        if (fieldName.Contains("."))
        {
            var firstPeriodIndex = fieldName.IndexOf('.');
            var firstfieldName = fieldName.Substring(0, firstPeriodIndex);
            var remainingfieldName = fieldName.Substring(firstPeriodIndex + 1);
            var nextObj = obj.GetType().GetField(firstfieldName).GetValue(obj);
            return GetValueString(remainingfieldName, nextObj);
        }
        var value = obj.GetType().GetField(fieldName).GetValue(obj);
        // Floats and doubles show two decimals (3.14159 gives 3.14), dates show their short form,
        // bools show Yes or No, and anything else shows its ToString.
        if (value is float || value is double)
        {
            var floatVal = Convert.ToSingle(value);
            return floatVal.ToString("0.00");
        }
        if (value is UDateTime)
        {
            return ((UDateTime)value).dateTime.ToShortDateString();
        }
        if (value is bool)
        {
            if ((bool)value)
            {
                return "Yes";
            }
            return "No";
        }
        return value.ToString();
    }
}
