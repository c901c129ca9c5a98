/*
 * Connects two buttons on a student's UI to its controller and switches which one is visible. The
 * call-on button asks the controller to call on the student, and the other button asks it to lower
 * the hand. The two swap methods are called from outside to show one button and hide the other.
 */
using UnityEngine;
using UnityEngine.UI;

public class AIStudentUI : MonoBehaviour
{
    [SerializeField]
    AIStudentController studentController;
    [SerializeField] Button callOnButton;
    /// <summary>
    /// GameObjects are cached in Awake, so the swap methods can toggle visibility without looking
    /// them up each time.
    /// </summary>
    GameObject callOnButtonObject;
    [SerializeField] Button lowerHandButton;
    /// <summary>
    /// Holds the lower-hand button's GameObject, the one SwapToHandRaiseButton shows.
    /// </summary>
    GameObject handRaiseButtonObject;

    private void Awake()
    {
        callOnButtonObject = callOnButton.gameObject;
        handRaiseButtonObject = lowerHandButton.gameObject;

    }

    private void Start()
    {
        // Listeners are added in Start, after Awake has cached the objects.
        callOnButton.onClick.AddListener(ClickCallOnButton);
        lowerHandButton.onClick.AddListener(ClickLowerHandButton);
    }

    private void ClickCallOnButton()
    {
        studentController.CallOnStudent();
    }

    private void ClickLowerHandButton()
    {
        studentController.LowerHand();
    }

    /// <summary>
    /// Shows the lower-hand button and hides the call-on button.
    /// </summary>
    public void SwapToHandRaiseButton()
    {
        callOnButtonObject.SetActive(false);
        handRaiseButtonObject.SetActive(true);
    }

    /// <summary>
    /// Shows the call-on button and hides the lower-hand button.
    /// </summary>
    public void SwapToCallOnButton()
    {
        callOnButtonObject.SetActive(true);
        handRaiseButtonObject.SetActive(false);
    }
}
