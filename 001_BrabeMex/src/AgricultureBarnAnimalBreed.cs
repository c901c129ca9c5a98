/*
 * Editor-creatable asset holding one animal breed's species, translated name, facts and their
 * translations, material variation and a scale that defaults to 1.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "CYSAVO/Agriculture/New Breed", fileName = "New Breed")]
public class AgricultureBarnAnimalBreed : ScriptableObject
{
    public enum Species { Cattle, Pig, Horse }
    public Species species;
    public string nameTranslation;
    public ActivityText[] sharedFacts;
    public string[] uniqueFacts;
    public string[] uniqueFactTranslations;
    public Material matVariation;
    public float scale = 1;
}
