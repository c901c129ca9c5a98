/*
 * An empty asset type, so ailments can be created from the Create menu.
 */
using UnityEngine;

namespace BrabeMex.CYSAVO.VetTech
{
    [CreateAssetMenu(fileName="Ailment", menuName="CYSAVO/Vet/Ailment", order = 0)]
    public class AnimalAilment : ScriptableObject
    {
        
    }
}
