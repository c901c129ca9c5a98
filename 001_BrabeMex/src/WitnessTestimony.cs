/*
 * Fills one testimony text with a translation key chosen at random from its variations.
 */
using TMPro;
using UnityEngine;

public class WitnessTestimony : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI witnessEntryText;

    [SerializeField] private TabletEntrySO[]
        witnessTestimonyVariations;

    public void InitializeAndSetRandomText()
    {
        // Random.Range with integer bounds excludes the maximum, so any variation can be picked.
        var randomTestimonyNumber = Random.Range(0, witnessTestimonyVariations.Length);
        VXRLTranslationHandler.Translate(witnessEntryText , witnessTestimonyVariations[randomTestimonyNumber].translationKey);
    }
}
