/*
 * Simulates a physical key whose top is moved by a Rigidbody and pushed back upward, firing events
 * as it crosses a press threshold. It also types into the shared reading text. Start ignores
 * collisions with the key top and the listed colliders, then measures the travel between the two
 * limit transforms. Each Update picks up the current target text from PatientDataManager, clamps
 * and pushes the key top, then compares its distance to the lower limit against the threshold.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

// Computerized EKG
public class KeyPressManager : MonoBehaviour
{
    public TMP_Text ReadingInput;

    [Header("Button Settings")]
    public Rigidbody buttonTopRigidbody;
    public Transform buttonTop;
    public Transform buttonLowerLimit;
    public Transform buttonUpperLimit;
    public float threshold = 0.5f;
    public float force = 10f;
    float upperLowerDiff;

    [Header("Sound Settings")]
    [Header("Collision Settings")]
    public Collider[] collidersToIgnore;

    [Header("Events")]
    public UnityEvent onPressed;
    public UnityEvent onReleased;

    bool isPressed = false;
    bool prevPressedState;

    void Awake()
    {
        
    }

    // Start is called before the first frame update
    void Start()
    {
        IgnoreCollisions();
        CalculateUpperLowerDifference();
        // Starting with isPressed true means a key that begins at rest fires onReleased on the
        // first check, not onPressed.
        isPressed = true;
    }

    // Update is called once per frame
    void Update()
    {
        // Typing follows whichever text PatientDataManager currently points at, so a
        // ChangeReadingInput call redirects key presses from the next frame on.
        if(ReadingInput != PatientDataManager.Instance.ReadingInput)
        {
            ReadingInput = PatientDataManager.Instance.ReadingInput;
        }

        UpdateButtonPosition();
        CheckButtonState();
    }

    void IgnoreCollisions()
    {
        Collider collider = GetComponent<Collider>();
        if (collider != null)
        {
            Physics.IgnoreCollision(collider, buttonTop.GetComponentInChildren<Collider>());
            foreach (Collider colliderToIgnore in collidersToIgnore)
            {
                Physics.IgnoreCollision(collider, colliderToIgnore);
            }
        }
    }

    void CalculateUpperLowerDifference()
    {
        // Travel is measured with the rotation cleared, so a tilted key uses its upright height
        // difference. The rotation is restored straight afterwards.
        if (transform.eulerAngles != Vector3.zero)
        {
            Vector3 temp = transform.eulerAngles;
            transform.eulerAngles = Vector3.zero;
            upperLowerDiff = buttonUpperLimit.position.y - buttonLowerLimit.position.y;
            transform.eulerAngles = temp;
        }
        else
        {
            upperLowerDiff = buttonUpperLimit.position.y - buttonLowerLimit.position.y;
        }
    }

    void UpdateButtonPosition()
    {
        // Locks the key top to its local vertical axis with no rotation, so only its local y can
        // change.
        buttonTop.transform.localPosition = new Vector3(0, buttonTop.transform.localPosition.y, 0);
        buttonTop.transform.localEulerAngles = new Vector3(0, 0, 0);
        // A local y of 0 or above snaps the top to the upper limit. Below that, a force of force ×
        // deltaTime pushes it back up along its own up axis.
        if (buttonTop.localPosition.y >= 0)
        {
            buttonTop.transform.position = buttonUpperLimit.position;
            
        }
        else
        {
            buttonTopRigidbody.AddForce(buttonTop.transform.up * force * Time.deltaTime);
        }

        if (buttonTop.localPosition.y <= buttonLowerLimit.localPosition.y)
        {
            buttonTop.transform.position = buttonLowerLimit.position;
        }
    }

    void CheckButtonState()
    {
        // If the travel is 0.02 and threshold is 0.5, the key counts as pressed when the top is
        // within 0.01 of the lower limit. isPressed makes each event fire once per transition.
        if (Vector3.Distance(buttonTop.position, buttonLowerLimit.position) < upperLowerDiff * threshold)
        {
            if (!isPressed)
            {
                isPressed = true;
                Pressed();
            }
        }
        else if (isPressed)
        {
            isPressed = false;
            Released();
        }
    }

    void Pressed()
    {
        prevPressedState = isPressed;
        onPressed.Invoke();
    }

    void Released()
    {
        prevPressedState = isPressed;
        onReleased.Invoke();
    }

    public void InsertCharacter(string character)
    {
        // A lone '-' is treated as an empty placeholder and replaced by the first typed character.
        // For example, '-' then '7' gives '7', while '12' then '3' gives '123'.
        if (ReadingInput.text == "-")
        {
            ReadingInput.text = "";
        }

        ReadingInput.text += character;
    }

    public void ClearTextField()
    {
        if (ReadingInput.text != "")
        {
            ReadingInput.text = "";
        }
    }
}
