/*
 * An empty asset type for symptoms, creatable from the Create menu.
 */
using UnityEngine;

namespace BrabeMex.CYSAVO.VetTech
{
    [CreateAssetMenu(fileName="Symptom", menuName="CYSAVO/Vet/Symptom", order = 0)]
    public class AnimalSymptom : ScriptableObject
    {
        
    }
}
