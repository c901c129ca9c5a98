/*
 * An asset type whose GetString returns an empty string.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Lab Report Template", menuName = "Lab Report/Lab Report Template")]
public class LabReportTemplate : ScriptableObject
{
    public string GetString()
    {
        return "";
    }
}
