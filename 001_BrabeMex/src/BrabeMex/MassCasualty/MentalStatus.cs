/*
 * Serializable class with no members, so it carries no data.
 */
using UnityEngine;
using BrabeMex.GlobalVariables;

namespace BrabeMex.MassCasualty
{
    [System.Serializable]
    public class MentalStatus
    {
   
    }
}
