/*
 * Passes its text component and a key to VXRLTranslationHandler.Translate; BreedStation calls it
 * for names and facts.
 */
using TMPro;
using UnityEngine;

public class BreedFact : MonoBehaviour
{
    public TextMeshProUGUI text;

    public void Translate(string key) {
        VXRLTranslationHandler.Translate(text, key);
    }
}
