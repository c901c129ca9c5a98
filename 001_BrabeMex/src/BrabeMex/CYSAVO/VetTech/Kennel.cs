/*
 * Holds one kennel's scene references and clipboard texts. It locks its door by making the door's
 * rigidbody kinematic, and it fills the clipboard from its animal's info.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrabeMex.CYSAVO.VetTech
{
    public class Kennel : MonoBehaviour
    {
        public Animal animal;
        public GameObject selectMe;
        public Button button;
        public Rigidbody door;
        public TMPro.TextMeshProUGUI tmpName, tmpSpecies, tmpBreed, tmpSex, tmpDay, tmpMonth, tmpYear, tmpSymptoms, tmpKnownAilments, tmpCurrentTreatments;

        void Awake() {
            Init();
        }

        void Init()
        {
        }

        public void SetDoorLocked(bool val) => door.isKinematic = val;

        public void SetClipboardText()
        {
            // Only the name and sex fields are written here.
            tmpName.text = animal.info.name;
            tmpSex.text = animal.info.sex.ToString();
        }
    }
}
