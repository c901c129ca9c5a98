/*
 * Asset holding one block of text together with its translation key.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "BrabeMex/New Activity Text", fileName = "activityText")]
public class ActivityText : ScriptableObject
{
    [TextArea(3, 20)]
    public string text;
    public string translationKey;
}
