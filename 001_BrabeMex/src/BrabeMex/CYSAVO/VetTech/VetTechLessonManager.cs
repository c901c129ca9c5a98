/*
 * Runs the kennel-choosing lesson. It draws numberOfDogs distinct kennels at random, gives each a
 * random dog, locks its door and wires its button, then marks one as correct. A button press calls
 * CheckSelectedAnimal, which unlocks and highlights the door if the kennel is the correct one.
 * DoorOpened removes that highlight. RandomizeKennels can be rerun, because it first clears the
 * previous round's listeners and picks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace BrabeMex.CYSAVO.VetTech
{
    public class VetTechLessonManager : MonoBehaviour
    {
        /// <summary>
        /// Each breed count is the number of names in its enum, which is the exclusive upper bound
        /// for a random breed index.
        /// </summary>
        public int GetDogBreedCount { get{ return System.Enum.GetNames(typeof(DogBreed)).Length;}}
        public int GetCatBreedCount { get{ return System.Enum.GetNames(typeof(CatBreed)).Length;}}
        public ListOfNames maleDogNames, femaleDogNames;

        [SerializeField]
        private HighlightManager helpHighlight;
        public Kenneling kennels;
        [System.Serializable]
        public class Kenneling
        {
            public List<Kennel> dogKennels, catKennels;
            public MonoFlag isDogComfortable, isCorrectDog, isPlayerCrouching, isDogDisplayingWarningSigns, isDogFollowing;
            public List<Button> buttons;
        }

        private Kennel correctKennel;

        public UnityEvent onCorrectKennel, onIncorrectKennel;

        List<Kennel> currentKennels = new List<Kennel>();

        [SerializeField]
        int numberOfDogs = 3;
        private int correctIndex;

        private HashSet<int> numbers = new HashSet<int>();

        private AnimalInfo animalToTreat;

        void Start()
        {
            RandomizeKennels();
        }

        public void RandomizeKennels()
        {
            for(int i = 0; i < currentKennels.Count; i++)
            {
                currentKennels[i].button.onClick.RemoveAllListeners();
            }

            currentKennels.Clear();
            numbers.Clear();
            correctKennel = null;

            System.Random rand = new System.Random();
            // The set drops repeats, so the loop ends only once numberOfDogs distinct indices have
            // been drawn. dogKennels must therefore hold at least that many kennels.
            while (numbers.Count < numberOfDogs)
            {
                numbers.Add(rand.Next(0, kennels.dogKennels.Count));
            }

            int c = 0;

            foreach (int num in numbers)
            {
                var kennel = kennels.dogKennels[num];

                RandomizeAnimal(kennel.animal);

                kennel.animal.gameObject.SetActive(true);
                currentKennels.Add(kennel);
                // Each run adds another listener; the next run removes it from the same
                // buttons first.
                kennel.button.onClick.AddListener(() => CheckSelectedAnimal(kennel));
                kennel.SetDoorLocked(true);
                kennel.SetClipboardText();
                c += 1;
            }

            // Integer Random.Range excludes the upper bound, so the index is a valid position
            // whenever at least one kennel was picked.
            correctIndex = Random.Range(0, currentKennels.Count);
            correctKennel = currentKennels[correctIndex];
        }

        public void CheckSelectedAnimal(Kennel kennel)
        {
            if(kennel == correctKennel)
            {
                onCorrectKennel?.Invoke();
                correctKennel.SetDoorLocked(false);
                helpHighlight.Add(kennel.door);
            }else{
                onIncorrectKennel?.Invoke();
            }
        }

        public void RandomizeAnimal(Animal animal)
        {
            var info = animal.info;

            info.sex = (Sex)(Random.Range(0, 2));

            // Only the Sex values 0 and 1 are drawn, and any value other than Male takes a female
            // name.
            animal.info.name = animal.info.sex == Sex.Male ? maleDogNames.GetRandomName() : femaleDogNames.GetRandomName();
            animal.info.species = Species.Dog;

            // Species was just set to Dog, so the dog breed count is the one used.
            animal.info.breed = animal.info.species == Species.Dog ? Random.Range(0, GetDogBreedCount) : Random.Range(0, GetCatBreedCount);

            animal.personality.RandomizePersonality();
        }

        public void DoorOpened()
        {
            // RandomizeKennels must have run first, since correctKennel is read here.
            helpHighlight.Remove(correctKennel.door);
        }

        public void SetKennelSelectButtonsActive(bool val)
        {
            foreach(var btn in currentKennels)
            {
                btn.selectMe.SetActive(val);
            }
        }
    }
}
