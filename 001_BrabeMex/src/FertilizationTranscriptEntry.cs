/*
 * Holds one transcript line. InitializeText stores the message, caches this RectTransform and the
 * parent's, sizes the height to the text's preferred height plus 30 and rebuilds the parent layout
 * at once. ReassignText clears and sets the stored message again and then forces a mesh update.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FertilizationTranscriptEntry : MonoBehaviour
{
    RectTransform parentRect;
    RectTransform thisRect;
    [SerializeField]
    private TextMeshProUGUI text;

    private string cachedMessage;

    public void InitializeText(string message)
    {
        cachedMessage = message;
        thisRect = GetComponent<RectTransform>();
        parentRect = transform.parent.GetComponent<RectTransform>();
        text.text = message;
        AdjustTextBlockHeightToMinPossible();
    }

    public void ReassignText()
    {
        text.text = string.Empty;
        text.text = cachedMessage;
        text.ForceMeshUpdate();
    }

    private void AdjustTextBlockHeightToMinPossible()
    {
        float textBlockHeight = 0;
        // Example: a preferred height of 120 gives a height of 150, and the width is kept.
        textBlockHeight += text.preferredHeight + 30f;
        thisRect.sizeDelta = new Vector2(thisRect.sizeDelta.x, textBlockHeight);

        LayoutRebuilder.ForceRebuildLayoutImmediate(parentRect);
    }
}
