/*
 * Scene hooks for a board. PlaceObject and RemoveObject pass the PlacePoint's placed object on to
 * its GamePiece, and the answer methods swap the question panel's text to give feedback.
 */
using Autohand;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Gameboard : MonoBehaviour
{
    [SerializeField]
    GameObject DragonStatue;

    [SerializeField]
    GameObject QuestionPanel;

    string questionText;
    public void PlaceObject(PlacePoint p)
    {
        p.GetPlacedObject().GetComponent<GamePiece>().placeObject();
    }

    public void RemoveObject(PlacePoint p)
    {
        p.GetPlacedObject().GetComponent<GamePiece>().RemoveObject();
    }

    public void CorrectAnswer()
    {
        // Cancels a pending restore from IncorrectAnswer, so it cannot overwrite "Correct!" five
        // seconds later.
        StopAllCoroutines();
        questionText = QuestionPanel.GetComponent<TextMeshProUGUI>().text;
        QuestionPanel.GetComponent<TextMeshProUGUI>().text = "Correct!";

    }

    public void IncorrectAnswer()
    {
        questionText = QuestionPanel.GetComponent<TextMeshProUGUI>().text;
        QuestionPanel.GetComponent<TextMeshProUGUI>().text = "Incorrect! Please Try Again!";
        StartCoroutine(ChangeQuestionText());
    }

    /// <summary>
    /// After five seconds, puts back the text that the last answer call saved.
    /// </summary>
    IEnumerator ChangeQuestionText()
    {
        yield return new WaitForSeconds(5f);
        QuestionPanel.GetComponent<TextMeshProUGUI>().text = questionText;
    }
}
