/*
 * Editor-created asset that pairs a tablet entry's multi-line text with a translation key.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "TabletEntry", menuName = "ScriptableObjects/TabletEntry")]
public class TabletEntrySO : ScriptableObject
{
    [TextArea(minLines:1, maxLines:15)]
    public string text;
    public string translationKey;
}
