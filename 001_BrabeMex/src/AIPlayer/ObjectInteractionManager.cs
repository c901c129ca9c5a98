/*
 * Singleton that mounts one LessonObject at a fixed anchor and wires the rotation buttons, the
 * rotation slider and the object's grab and release events to it. EnableViewer unbinds the
 * previous object, reparents the new one, then binds to it. DisableViewer unbinds, hides the
 * object and clears currentLessonObject. Because bind and unbind are always paired around that
 * shared field, the buttons drive only the object currently shown. The class also adds the
 * AlwaysOnTop layer to the main camera and shows or hides every InteractivePoint by toggling its
 * parent.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace AIPlayer
{
    public class ObjectInteractionManager : MonoBehaviour
    {
        [Header("Objects")]
        public GameObject objectGroup;
        public Button startRotationButton;
        public Button stopRotationButton;
        public Slider objRotationSlider;
        public LessonObject currentLessonObject;
        [SerializeField] List<GameObject> interactivePointsButtons;


        [SerializeField]
        Transform objectLessonAnchor;

        //Make it a singleton
        public static ObjectInteractionManager Instance { get; private set; }
        public void Awake()
        {
            // The first instance to wake becomes Instance. Any later copy destroys its whole
            // GameObject, not just this component.
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                Destroy(gameObject);
            }
        }
        public void Start()
        {
            //add the avtive render plane to our camera layers so it can show up
            Camera camera = Camera.main;


            if (camera != null)
            {

                // Sets the bit for the AlwaysOnTop layer with OR, so the main camera also renders
                // that layer and keeps every layer it already had.
                camera.cullingMask |= 1 << LayerMask.NameToLayer("AlwaysOnTop");
            }
        }

        public void EnableViewer(GameObject lessonObject)
        {
            // Unbind Old Listeners
            if (currentLessonObject != null)
            {
                // This has to happen before currentLessonObject is replaced, because
                // UnbindListeners detaches from whatever that field holds. Otherwise the old
                // object's grab and release events would keep toggling these buttons.
                UnbindListeners();
            }

            // Set for New Object
            currentLessonObject = lessonObject.GetComponent<LessonObject>();

            // Set Objects Location
            lessonObject.transform.parent = objectLessonAnchor;
            // World position and rotation are copied from the anchor, so the object sits exactly
            // at the anchor's pivot whatever its earlier offset was. Scale is then reset to one
            // relative to the anchor.
            lessonObject.transform.position = objectLessonAnchor.position;
            lessonObject.transform.rotation = objectLessonAnchor.rotation;
            lessonObject.transform.localScale = Vector3.one;
            lessonObject.SetActive(true);

            // Bind New Listeners
            BindListeners();

            // Reset Buttons Stats
            ResetRotationButtons(true);

            // Activate the callback group
            objectGroup.SetActive(true);

        }

        public void DisableViewer()
        {
            // Unbind All Listeners
            if (currentLessonObject != null)
            {
                // Listeners are removed while the reference is still set. After the field is
                // nulled below, there is nothing left to unbind from.
                UnbindListeners();
                currentLessonObject.gameObject.SetActive(false);
            }

            currentLessonObject = null;

            // Disable the callback group
            objectGroup.SetActive(false);
        }

        // Button Setup
        private void BindListeners()
        {
            // These are the same method delegates that UnbindListeners removes. When no object is
            // mounted, the buttons and slider have no handlers from this class, because
            // EnableViewer binds only after assigning an object.
            startRotationButton.onClick.AddListener(OnStartRotationPressed);
            stopRotationButton.onClick.AddListener(OnStopRotationPressed);
            objRotationSlider.onValueChanged.AddListener(OnSliderValueChanged);

            // Bind to object interactions
            currentLessonObject.OnObjectGrabbed += HandleObjectGrabbed;
            currentLessonObject.OnObjectReleased += HandleObjectReleased;
        }
        private void UnbindListeners()
        {
            startRotationButton.onClick.RemoveListener(OnStartRotationPressed);
            stopRotationButton.onClick.RemoveListener(OnStopRotationPressed);
            objRotationSlider.onValueChanged.RemoveListener(OnSliderValueChanged);

            // Unbind to object interactions
            currentLessonObject.OnObjectGrabbed -= HandleObjectGrabbed;
            currentLessonObject.OnObjectReleased -= HandleObjectReleased;
        }

        private void OnStartRotationPressed()
        {
            currentLessonObject.StartRotation();
            // Passing true shows the Stop button and hides Start, so only the button that would
            // change the current state is visible.
            ResetRotationButtons(true);

        }
        private void OnStopRotationPressed()
        {
            currentLessonObject.StopRotation();
            ResetRotationButtons(false);
        }
        private void OnSliderValueChanged(float value)
        {
            currentLessonObject.OnRotationValueChanged(value);
        }

        // Button Visibility Handlers

        private void HandleObjectGrabbed()
        {
            ResetRotationButtons(false); // Force "Start" to show
        }
        private void HandleObjectReleased()
        {
            ResetRotationButtons(true); // Force "Stop" to show
        }
        private void ResetRotationButtons(bool showStop)
        {
            // Start and Stop are always set to opposite visibility. For example, showStop false
            // shows Start and hides Stop.
            startRotationButton.gameObject.SetActive(!showStop);
            stopRotationButton.gameObject.SetActive(showStop);
        }

        public void HideInteractivePoints()
        {
            // Inactive objects are included so that points whose parents were hidden earlier are
            // found again by ShowInteractivePoints. Each point needs a parent transform, since it
            // is the parent that gets toggled.
            var interactivePoints = FindObjectsByType<InteractivePoint>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (InteractivePoint interactivePoint in interactivePoints)
            {
                GameObject parentObject = interactivePoint.gameObject.transform.parent.gameObject;
                parentObject.SetActive(false);
            }
        }
        public void ShowInteractivePoints()
        {
            var interactivePoints = FindObjectsByType<InteractivePoint>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (InteractivePoint interactivePoint in interactivePoints)
            {
                GameObject parentObject = interactivePoint.gameObject.transform.parent.gameObject;
                parentObject.SetActive(true);
            }
        }

        public void HideInteractivePointsButtons()
        {
            // Only the serialized list is affected. These buttons are not located at runtime like
            // the points are.
            foreach (GameObject button in interactivePointsButtons)
            {
                button.SetActive(false);
            }
        }
    }

}
