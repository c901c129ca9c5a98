/*
 * Turns a spawned model into a grabbable, slowly spinning lesson object. SetupLessonObject adds a
 * grab component, a kinematic rigidbody and a sphere collider, and Update spins the model about
 * its vertical axis while autoRotate is on. Grabbing turns the rigidbody non-kinematic, stops the
 * spin and raises OnObjectGrabbed. Releasing makes the body kinematic again, snaps the model back
 * to its local origin, resumes spinning and raises OnObjectReleased. The spin and
 * OnRotationValueChanged share one rotation value, so each continues from where the other left it.
 */
using UnityEngine;
using System.Collections.Generic;
using Autohand;

namespace AIPlayer
{
    public class LessonObject : MonoBehaviour
    {
        
        public GameObject errorGroup;

        List<InteractivePoint> interactivePoints = new List<InteractivePoint>();

        public int nodeIndex;
        bool errored;

        GameObject lessonObject;
        Grabbable grabbable;
        Rigidbody rb;
        public bool autoRotate = true;
        public float rotationSpeed = 45f;

        /// <summary>
        /// Spin progress in 0..1, mapped to 0..360 degrees; at a lerpSpeed of 0.25 per second a
        /// full turn takes 4 seconds.
        /// </summary>
        float currentValue = 0f;
        float targetValue = 1f;
        float lerpSpeed = 0.25f;

        float minRotation = 0f;
        float maxRotation = 360f;

        public void SetErrored(bool _errored)
        {
            errored = _errored;
            errorGroup.SetActive(errored);
        }

        public event System.Action OnObjectGrabbed;
        public event System.Action OnObjectReleased;

        void Update()
        {
            if (autoRotate)
            {
                AutoRotateObject();
            }
        }
        void OnEnable()
        {
            autoRotate = true;
        }

        void OnDisable()
        {
            autoRotate = false;
        }

        // Add an interactive points reference
        public void AddInteractivePoint(InteractivePoint interactivePoint)
        {
            interactivePoints.Add(interactivePoint);

            interactivePoint.onClick.AddListener(() => OnPointClicked(interactivePoint));
        }

        // Unlisten to click events
        void OnPointClicked(InteractivePoint interactivePoint)
        {
            interactivePoint.onClick.RemoveListener(() => OnPointClicked(interactivePoint));
        }

        // Properly sets up the lesson object for lerping, grabbing, and releasing
        public void SetupLessonObject(GameObject _lessonObject)
        {
            // Each call adds a new set of components, so it is meant to run once per model; rb and
            // grabbable are assigned only here and must exist before any grab callback or
            // ResetObject runs.
            Debug.Log("Setting up lesson object: " + _lessonObject.name);
            lessonObject = _lessonObject;
            grabbable = lessonObject.gameObject.AddComponent<Grabbable>();
            grabbable.ignoreWeight = true;
            rb = lessonObject.gameObject.AddComponent<Rigidbody>();
            rb.isKinematic = true;
            grabbable.onGrab.AddListener(OnGrabbed);
            grabbable.onRelease.AddListener(OnReleased);
            lessonObject.gameObject.AddComponent<SphereCollider>();
            lessonObject.gameObject.layer = 31;
        }

        // Callback when the object is grabbed
        void OnGrabbed(Hand arg0, Grabbable arg1)
        {
            rb.isKinematic = false;
            autoRotate = false;
            OnObjectGrabbed?.Invoke();
        }

        // Callback when the object is released
        void OnReleased(Hand arg0, Grabbable arg1)
        {
            rb.isKinematic = true;

            // The reset runs before OnObjectReleased, so listeners see the model already back at
            // its local origin with identity rotation and unit scale.
            ResetObject();
            
            autoRotate = true;
            OnObjectReleased?.Invoke();
        }

        // Starts the lesson object rotation
        public void StartRotation()
        {
            autoRotate = true;
        }

        // Stops the lesson object rotation
        public void StopRotation()
        {
            autoRotate = false;
        }

        // Rotate the object around its vertical axis
        void AutoRotateObject()
        {
            currentValue = Mathf.MoveTowards(currentValue, targetValue, Time.deltaTime * lerpSpeed);
            // MoveTowards stops exactly at 1, so the value wraps to 0; 360 and 0 degrees give the
            // same facing, so the loop shows no jump.
            if(currentValue >= 1f)
            {
                currentValue = 0f;
            }
            ApplyRotation(currentValue);
        }

        // Callback based function for rotating the lesson object
        public void OnRotationValueChanged(float value)
        {
            currentValue = value;
            ApplyRotation(value);
        }

        // Applies a rotation to the lesson object between the min and max
        void ApplyRotation(float value)
        {
            if(lessonObject == null)
            {
                return;
            }
            
            // Only the y angle is replaced, and x and z keep their current Euler values; for
            // example, a value of 0.25 gives 90 degrees.
            float yRotation = UnityEngine.Mathf.Lerp(minRotation, maxRotation, value);
            Vector3 currentRotation = lessonObject.transform.rotation.eulerAngles;
            currentRotation.y = yRotation;
            lessonObject.transform.rotation = Quaternion.Euler(currentRotation);
        }

        // Resets the lesson object transform to default
        void ResetObject()
        {
            grabbable.gameObject.transform.localPosition = Vector3.zero;
            grabbable.gameObject.transform.localRotation = Quaternion.identity;
            grabbable.gameObject.transform.localScale = Vector3.one;
        }
    }
}
