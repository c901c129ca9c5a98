/*
 * An empty asset type for treatments, creatable from the Create menu.
 */
using UnityEngine;

namespace BrabeMex.CYSAVO.VetTech
{
    [CreateAssetMenu(fileName="Treatment", menuName="CYSAVO/Vet/Treatment", order = 0)]
    public class AnimalTreatment : ScriptableObject
    {
        
    }
}
