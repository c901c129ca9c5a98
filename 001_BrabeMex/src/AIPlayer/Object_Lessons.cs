using Autohand;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace AIPlayer
{
    /// <summary>
    /// Grabbable lesson object in a window. Sliders drive rotation and scale, and the object snaps
    /// back when released inside the return trigger.
    /// </summary>
    public class Object_Lessons : MonoBehaviour
    {
        // Object References
        GameObject lessonObject;
        Rigidbody body;
        Grabbable grabbable;

        [SerializeField]
        TextMeshProUGUI objectNameText;

        [SerializeField]
        Transform objectParent;

        public MeshRenderer renderPlane;

        public GameObject renderObjectParent;

        [SerializeField]
        GameObject canvas;

        [SerializeField]
        Vector3 canvasFollowOffset;

        [SerializeField]
        Slider rotationSlider;

        [SerializeField]
        Slider scaleSlider;

        public bool canvasIsActive = true;

        [SerializeField]
        float startingScale = 1f;

        // Initial values for the slider
        float currentValue = 0.0f;
        // Specify the target value
        float targetValue = 1.0f;
        // Specify the speed of interpolation
        float lerpSpeed = 0.25f;
        float maxRotation = 360f;
        /// <summary>
        /// Used only by ResizeObjectBackground. The closer the camera, the larger the background:
        /// 2x at minDistance or nearer, 1.5x at maxDistance or farther.
        /// </summary>
        Vector3 minScale = new Vector3(1.5f, 1.5f, 1.5f);
        Vector3 maxScale = new Vector3(2f, 2f, 2f);
        float minRotation;
        public bool autoRotate = true;

        [SerializeField]
        RectTransform backgroundImage;

        public float minDistance = 2f; // Closest distance for scaling effect
        public float maxDistance = 10f;

        public bool resetObject = false;

        public bool isInReturnTrigger = false;

        [SerializeField]
        MeshRenderer returnTriggerRend;

        [SerializeField] 
        GameObject returnImage;

        Animator windowAnim;

        [SerializeField]
        Animator returnCircleAnim;
        void Awake()
        {
            // listen for object names
            LessonDeserializer.Instance.eventsOnDoneLoading.AddListener(GetObjectAnchorPoint);
        }

        void Start()
        {
            // Grab a reference to the grabbable child so we can use it for AutoHand Callbacks
            grabbable = GetComponentInChildren<Grabbable>();
            // The grabbable child is what moves. body and grabbable are set here in Start, so
            // OnDisable or OnDestroy running before Start would dereference null.
            lessonObject = grabbable.gameObject;
            body = lessonObject.GetComponentInChildren<Rigidbody>();

            // Add callback listeners
            grabbable.onGrab.AddListener(OnGrabbed);
            grabbable.onRelease.AddListener(OnReleased);
            scaleSlider.onValueChanged.AddListener(OnScaleChanged);
            rotationSlider.onValueChanged.AddListener(OnRotationChanged);

            windowAnim = GetComponent<Animator>();
        }

        void OnEnable()
        {
        }

        /// <summary>
        /// Disabling snaps the object home and turns auto rotation back on, so reopening always
        /// starts from the rest pose.
        /// </summary>
        void OnDisable()
        {
            ResetLessonObject();
            renderPlane.enabled = true;
            objectParent.transform.GetChild(0).gameObject.SetActive(false);
            returnCircleAnim.SetBool("objectPlaced", true);
            returnCircleAnim.SetBool("objectActive", false);
        }

        void GetObjectAnchorPoint()
        {
        }

        void Update()
        {
            // Handle auto rotation
            if (renderObjectParent != null)
            {
                if (autoRotate)
                {
                    AutoRotateObject();
                }
            }
        }

        void OnDestroy()
        {
            grabbable.onGrab.RemoveListener(OnGrabbed);
            grabbable.onRelease.RemoveListener(OnReleased);
            scaleSlider.onValueChanged.RemoveListener(OnScaleChanged);
            rotationSlider.onValueChanged.RemoveListener(OnRotationChanged);
        }

        // AutoHand Grabbed Callback
        void OnGrabbed(Hand hand, Grabbable grab)
        {
            SetCanvasActive(false);

            // Deactivate the render mesh
            renderPlane.enabled = false;


            // Toggle body Physics
            body.isKinematic = false;
            SetAutoRotate(false);

            returnImage.SetActive(true);

            // Child 0 of objectParent is shown during a grab and hidden after a return. This is
            // assumed to be the return target visual.
            objectParent.transform.GetChild(0).gameObject.SetActive(true);

            // Toggle Circle visual
            returnCircleAnim.SetBool("objectActive", true);
            returnCircleAnim.SetBool("objectPlaced", false);
            returnCircleAnim.SetBool("objectEntered", false);
        }


        void OnReleased(Hand hand, Grabbable grab)
        {

            // Turn Physics back off to re-enable rotation;
            body.isKinematic = true;

            // When the object is dropped outside the trigger, it stays where released and stays
            // non-kinematic-off (kinematic), so it hangs in place.
            if (isInReturnTrigger)
            {
                // Re-enable the render plane
                renderPlane.enabled = true;

                // Sets the object back to the bound state.
                ResetLessonObject();

                objectParent.transform.GetChild(0).gameObject.SetActive(false);

                // Hides return circle
                returnCircleAnim.SetBool("objectPlaced", true);
                returnCircleAnim.SetBool("objectActive", false);
            }

        }

        void SetCanvasActive(bool active)
        {
            canvasIsActive = active;
            canvas.SetActive(active);
        }

        void ResetLessonObject()
        {
            // Snap back to the parent transform when released
            lessonObject.transform.localPosition = Vector3.zero;
            lessonObject.transform.localRotation = Quaternion.identity;
            
            // reactiavte the canvas
            
            SetCanvasActive(true);
            autoRotate = true;
        }

        void OnScaleChanged(float value)
        {
            // Scale the lesson object relative to the slider value.
            lessonObject.transform.localScale = new Vector3(startingScale + value, startingScale + value, startingScale + value);
            renderObjectParent.transform.localScale = new Vector3(startingScale + value, startingScale + value, startingScale + value);


        }

        public void SwitchAutoRotate()
        {
            // Switch rotation bool
            autoRotate = !autoRotate;
        }

        void SetAutoRotate(bool isRotating)
        {
            autoRotate = isRotating;
        }

        /// <summary>
        /// Advances the slider by lerpSpeed per second and wraps at 1, so a full turn takes about 4
        /// seconds. The rotation itself is applied through the slider's OnRotationChanged.
        /// </summary>
        void AutoRotateObject()
        {
            currentValue = rotationSlider.value;
            currentValue = Mathf.MoveTowards(currentValue, targetValue, Time.deltaTime * lerpSpeed);

            if (currentValue >= 1f)
            {
                currentValue = 0f;
            }

            // Move rot slider;
            rotationSlider.value = currentValue;
        }

        void ResetRotation()
        {
            rotationSlider.value = 0f;
        }

        public void SetIsInReturnTrigger(bool isInTrigger)
        {
            isInReturnTrigger = isInTrigger;
            returnCircleAnim.SetBool("objectEntered", isInTrigger);
        }

        public void ResumeLesson()
        {
            // Start lesson from point!
            LessonManager.Instance.ResumeLesson(false, false, false);
        }

        public void MinimizeWindow()
        {
            windowAnim.SetBool("OpenWindow", false);
        }

        public void StartDisableAfterSeconds()
        {
            StartCoroutine(DisableRoutine());
        }
        /// <summary>
        /// 1.5 seconds is meant to match the close animation's length. Deactivating also triggers
        /// OnDisable's reset.
        /// </summary>
        public IEnumerator DisableRoutine()
        {
            // Wait to disable the object after the animation duration
            yield return new WaitForSeconds(1.5f);
            gameObject.SetActive(false);
        }

        void OnRotationChanged(float value)
        {
            // Normalized value to degrees. With minRotation at 0, a value of 0.25 gives 90°. Only
            // world Y changes, and X and Z are kept.
            float rotation = Mathf.Lerp(minRotation, maxRotation, value);

            // Get the current rotation of the child
            Vector3 currentRotation = renderObjectParent.transform.rotation.eulerAngles;

            // Only modify the Y-axis rotation
            currentRotation.y = rotation;

            // Apply the new rotation
            renderObjectParent.transform.rotation = Quaternion.Euler(currentRotation);
        }

        void ResetScale()
        {
            scaleSlider.value = 0f;
        }
        void SetCanvasToOffset()
        {
            // Get the object's world position
            Vector3 itemWorldPosition = lessonObject.transform.position;

            // Calculate the new canvas position based on the offsets
            Vector3 newCanvasPosition = new Vector3(
                itemWorldPosition.x + canvasFollowOffset.x,
                itemWorldPosition.y + canvasFollowOffset.y,
                itemWorldPosition.z + canvasFollowOffset.z
            );

            // Set the canvas position
            canvas.transform.position = newCanvasPosition;
        }

        void ResizeObjectBackground()
        {
            // Calculate the normalized distance between the player and the object
            float distance = Mathf.Clamp(Vector3.Distance(Camera.main.transform.position, backgroundImage.position), minDistance, maxDistance);
            // Maps the clamped distance to 0–1. With defaults, 6 m gives (6-2)/8 = 0.5, which is a
            // scale of 1.75.
            float normalizedDistance = (distance - minDistance) / (maxDistance - minDistance);

            // Interpolate between the min and max scales based on the distance
            Vector3 newScale = Vector3.Lerp(maxScale, minScale, normalizedDistance);

            // Apply the new scale to the object
            backgroundImage.transform.localScale = newScale;
        }
    }
}
