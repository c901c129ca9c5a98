/*
 * A grabbable answer board showing its statement's translated text, with a marker of where it last
 * landed. Grabbing shows the marker, a successful drop hides it and moves it to the board's pose,
 * and a failed drop only hides it. Reset returns the board to its starting pose.
 */
using OldQuiz;
using TMPro;
using UnityEngine;

public class CarpentryBoard : MonoBehaviour
{
    [SerializeField] TrueFalseUserResponse response;
    [SerializeField] TextMeshProUGUI tmp;

    [SerializeField] GameObject lastPlace;
    private Vector3 startPosition;
    private Quaternion startRotation;

    void Start()
    {
        // Unparented so the marker stays in place while the board is carried.
        lastPlace.transform.SetParent(null);
        startPosition = transform.position;
        startRotation = transform.rotation;

        if (response == null)
        {
            response = GetComponent<TrueFalseUserResponse>();
        }

        UpdateText();
    }

    public void Reset()
    {
        this.transform.position = startPosition;
        this.transform.rotation = startRotation;
    }

    private void OnValidate()
    {

    }

    private void UpdateText()
    {
        VXRLTranslationHandler.Translate(tmp, response.statement.translationKey);
    }

    public void OnDroppedSuccess()
    {
        lastPlace.SetActive(false);

        lastPlace.transform.position = transform.position;
        lastPlace.transform.rotation = transform.rotation;
    }

    public void OnDroppedFail()
    {
        lastPlace.SetActive(false);
    }

    public void OnGrabbed()
    {
        lastPlace.SetActive(true);
    }
}
