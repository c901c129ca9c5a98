/*
 * Formats a scale object's name, weight and optional weight range into one rich-text label. The
 * manager's significantFigures sets how many decimals appear.
 */
using System.Linq;
using TMPro;
using UnityEngine;

public class AlgebraScaleInspectTool : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI tmpName;
    [SerializeField] private TextMeshProUGUI tmpWeight;
    [SerializeField] private TextMeshProUGUI tmpWeightRange;

    private void Awake()
    {
    }
    private void Start()
    {
    }
    public void SetText(AlgebraScaleObject scaleObject)
    {
        if (scaleObject == null)
            return;

        string s = "";
        // One "#" per significant figure, so a value of 3 yields "0.###", which prints 2.34567 as
        // 2.346 and 2.5 as 2.5.
        string sigKey = string.Concat(Enumerable.Repeat("#", AlgebraScalesManager.instance.significantFigures));

        s += "<align=\"center\"><size=200%><b>{0}</b><size=100%></align>\n" +
            "<align=\"left\">Weight: {1:0." + sigKey + "} " + scaleObject.GetUnit.ToString() + "\n";

        // The range line is added only for objects that use a mass range, though both range values
        // are always passed to the format call.
        if (scaleObject.useMassRange)
            s += "Weight Range: {2:0." + sigKey + "} - {3:0." + sigKey + "} " + scaleObject.GetUnit.ToString();

        tmpName.text = string.Format(s, scaleObject.objectName, scaleObject.GetMass(), scaleObject.massRange.x, scaleObject.massRange.y);
    }
    public void ResetText()
    {
        // Clears the single label that SetText writes, including its weight lines.
        tmpName.text = "";
    }
}
