/*
 * Shows the translated text of the disease at index on startup; CheckDisease advances index and
 * updates the text afterward.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class BoardSymptoms : MonoBehaviour
{
    public TextMeshProUGUI textbox;

    public List<DiseaseData> diseases;
    public List<GameObject> diseaseCards;
    public List<GameObject> systemCards;

    public int index = 0;
    void Start()
    {
        VXRLTranslationHandler.Translate(textbox, diseases[index].TranslationKey);
    }

    
}
