/*
 * Shows one randomly chosen translated text, picked by index from its variations, in a single text
 * label.
 */
using BrabeMex.Misc;
using TMPro;
using UnityEngine;

public class CaseInfoEntry : MonoBehaviour
{

    [SerializeField] private TextMeshProUGUI caseInfoText;
    [SerializeField] private TabletEntrySO[] caseInfoEntryVariations;

    public int caseInfoEntryVariationCount { get => caseInfoEntryVariations.Length; }


    public void InitializeAndSetRandomText(byte randIndex)
    {
        VXRLTranslationHandler.Translate(
            caseInfoText,
            caseInfoEntryVariations[randIndex].translationKey
            );
    }
}
