/*
 * A serializable record of one animal's identity and birth date, plus its symptom, test, ailment
 * and treatment assets. Breed is an index into the breed enum for its species.
 */
using UnityEngine;

namespace BrabeMex.CYSAVO.VetTech
{
    [System.Serializable]
    public class AnimalInfo
    {
        public string name;
        public Species species;
        public Sex sex;
        public int breed;

        public int birthMonth;
        public int birthDay;
        public int birthYear;

        public AnimalSymptom[] symptoms;
        public AnimalTest[] tests;
        public AnimalAilment[] ailments;
        public AnimalTreatment[] requiredTreatments;
        public AnimalTreatment[] alreadyAdministeredTreatments;

        public void Randomize()
        {

        }
    }
}
