/*
 * Spawns planks chosen through world-space UI buttons. The buttons set a plank type (2x4, 2x6 or
 * 4x4) and cycle an index through that type's array of lengths. UpdatePreview turns the type and
 * index into height, width and length, updates the label and scales a preview plank. GeneratePlank
 * takes an object from the pool, places it beside the spawn point, applies the same dimensions and
 * turns on its physics and grabbing.
 */
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BrabeMex.CYSAVO.Carpentry
{
    public class PlankCreator : MonoBehaviour
    {
        [SerializeField] private Pool pool;
        [SerializeField] private GameObject plankPrefab;
        [SerializeField] private Transform spawnPoint;

        [SerializeField] private Button buttonIncreaseLength;
        [SerializeField] private Button buttonDecreaseLength;
        [SerializeField] private Button generatePlankButton;
        [SerializeField] private Button button2x4;
        [SerializeField] private Button button4x4;
        [SerializeField] private Button button2x6;
        [SerializeField] private TextMeshPro lengthTMP;

        public enum SelectedPlankType
        {
            _2x4,
            _2x6,
            _4x4
        }


        /// <summary>
        /// Overwritten by UpdatePreview with the current type's array; the length buttons step
        /// through whichever array it holds.
        /// </summary>
        [SerializeField]
        private float[] validLengths;
        [SerializeField]
        private float[] _2x4Lengths;
        [SerializeField]
        private float[] _2x6Lengths;
        [SerializeField]
        private float[] _4x4Lengths;
        /// <summary>
        /// Must be a valid index into the selected type's array; it resets to 0 whenever the type
        /// changes.
        /// </summary>
        [SerializeField]
        private int lengthIndex;
        [SerializeField]
        private SelectedPlankType selectedPlankType = SelectedPlankType._4x4;

        [SerializeField]
        private WoodenPlank previewPlank;
        [SerializeField]
        private Transform previewCenter;

        private float currentHeight;
        private float currentWidth;
        private float currentLength;
        /// <summary>
        /// Starts as _2x4, the enum's default. With the default _4x4 selection, the first
        /// UpdatePreview therefore resets lengthIndex to 0. If _2x4 is selected, the serialized
        /// index is kept.
        /// </summary>
        private SelectedPlankType lastSelected;

        public void SetSelectedPlankType(SelectedPlankType _selectedPlankType)
        {
            selectedPlankType = _selectedPlankType;
            UpdatePreview();
        }

        private void OnEnable()
        {
            buttonDecreaseLength.onClick.AddListener(DecreaseLength);
            buttonIncreaseLength.onClick.AddListener(IncreaseLength);
            generatePlankButton.onClick.AddListener(GeneratePlank);
            button2x4.onClick.AddListener(() => SetSelectedPlankType(SelectedPlankType._2x4));
            button2x6.onClick.AddListener(() => SetSelectedPlankType(SelectedPlankType._2x6));
            button4x4.onClick.AddListener(() => SetSelectedPlankType(SelectedPlankType._4x4));
        }

        private void OnDisable()
        {
            buttonDecreaseLength.onClick.RemoveListener(DecreaseLength);
            buttonIncreaseLength.onClick.RemoveListener(IncreaseLength);
            generatePlankButton.onClick.RemoveListener(GeneratePlank);
            button2x4.onClick.RemoveListener(() => SetSelectedPlankType(SelectedPlankType._2x4));
            button2x6.onClick.RemoveListener(() => SetSelectedPlankType(SelectedPlankType._2x6));
            button4x4.onClick.RemoveListener(() => SetSelectedPlankType(SelectedPlankType._4x4));
        }

        void Start()
        {
            UpdatePreview();
        }

        private void UpdatePreview()
        {
            if (lastSelected != selectedPlankType)
            {
                lengthIndex = 0;
            }
            lastSelected = selectedPlankType;
            // Height and width come from the type name, so _2x6 gives height 2 and width 6.
            switch (selectedPlankType)
            {
                case SelectedPlankType._2x4:
                    currentHeight = 2f;
                    currentWidth = 4f;
                    currentLength = _2x4Lengths[lengthIndex];
                    validLengths = _2x4Lengths;
                    break;
                case SelectedPlankType._2x6:
                    currentHeight = 2f;
                    currentWidth = 6f;
                    currentLength = _2x6Lengths[lengthIndex];
                    validLengths = _2x6Lengths;
                    break;
                case SelectedPlankType._4x4:
                    currentHeight = 4f;
                    currentWidth = 4f;
                    currentLength = _4x4Lengths[lengthIndex];
                    validLengths = _4x4Lengths;
                    break;
            }
            lengthTMP.text = validLengths[lengthIndex].ToString();
            previewPlank.SetPlankData(currentHeight, currentWidth, currentLength);
            // The scale is 60 divided by the length, so a length of 96 gives 0.625. Length times
            // scale is always 60, so every preview shows the same size.
            previewPlank.transform.localScale = (60f / currentLength) * Vector3.one;
            // Shifts the preview left by half its scaled length. Because the scaled length is
            // always 60, the offset is -30 / inchConversion for every plank.
            previewPlank.transform.localPosition = new Vector3(-((currentLength * previewPlank.transform.localScale.x) / WoodenPlank.inchConversion) / 2, 0, 0);
        }

        [Button]
        void IncreaseLength()
        {
            // Wraps forward. With three lengths, index 2 goes back to 0.
            lengthIndex = (lengthIndex + 1) % validLengths.Length;
            lengthTMP.text = validLengths[lengthIndex].ToString();
            UpdatePreview();
        }

        [Button]
        void DecreaseLength()
        {
            // C# % keeps the sign, so index 0 becomes -1 here. The next step turns it into the
            // last index, 2 for three lengths.
            lengthIndex = (lengthIndex - 1) % validLengths.Length;
            if(lengthIndex < 0)
            {
                lengthIndex = validLengths.Length + lengthIndex;
            }
            lengthTMP.text = validLengths[lengthIndex].ToString();
            UpdatePreview();
        }

        public void GeneratePlank()
        {
            GameObject plankObj = pool.GetPooledObject();
            // Offsets the spawn along world x, whatever the spawn point's rotation, by half the
            // plank's length in converted units.
            plankObj.transform.position = spawnPoint.position + (new Vector3(1, 0, 0) * (currentLength / WoodenPlank.inchConversion)/2);
            plankObj.transform.rotation = spawnPoint.rotation;
            // A pooled object without a WoodenPlank is left positioned but inactive.
            if (!plankObj.TryGetComponent<WoodenPlank>(out var plank)) return;
            plank.SetPlankData(currentHeight, currentWidth, currentLength);
            // The object is activated only after its dimensions are set; physics and grabbing are
            // then switched on.
            plankObj.SetActive(true);
            plankObj.GetComponent<Rigidbody>().isKinematic = false;
            plankObj.GetComponent<Autohand.Grabbable>().enabled = true; 
        }
    }
}
