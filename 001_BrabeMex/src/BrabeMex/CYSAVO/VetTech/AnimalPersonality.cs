/*
 * Holds the yes/no reactions an animal has to player actions.
 */
using UnityEngine;

namespace BrabeMex.CYSAVO.VetTech
{
    [System.Serializable]
    public class AnimalPersonality
    {
        public bool acceptGreeting, acceptPlayerCrouching, acceptSmellHand, acceptSmellLeash, acceptTreat, acceptLift;

        public void RandomizePersonality()
        {
            // Range(0, 2) on ints returns 0 or 1, so each flag is a coin toss.
            // acceptPlayerCrouching keeps its value.
            acceptGreeting = Random.Range(0, 2) == 0;
            acceptSmellHand = Random.Range(0, 2) == 0;
            acceptSmellLeash = Random.Range(0, 2) == 0;
            acceptTreat = Random.Range(0, 2) == 0;
            acceptLift = Random.Range(0, 2) == 0;
        }
    }
}
