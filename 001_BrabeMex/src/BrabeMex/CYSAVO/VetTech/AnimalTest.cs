/*
 * An empty asset type for tests, creatable from the Create menu.
 */
using UnityEngine;

namespace BrabeMex.CYSAVO.VetTech
{
    [CreateAssetMenu(fileName="Test", menuName="CYSAVO/Vet/Test", order = 0)]
    public class AnimalTest : ScriptableObject
    {
        
    }
}
