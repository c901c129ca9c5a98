/*
 * Disease prompt asset: CheckSystem matches its TranslationKey to the prompt and its System to
 * cards.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "DiseaseData", menuName = "ScriptableObjects/DiseaseData", order = 4)]
public class DiseaseData : ScriptableObject
{
    public string TranslationKey;
    public string Disease;
    [TextArea]
    public string Symptoms;
    public string System;
}
