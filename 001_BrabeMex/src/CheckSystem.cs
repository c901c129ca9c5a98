/*
 * Judges the cards a player drops into this trigger tray against the disease currently prompted on
 * the board, working in tandem with the paired CheckDisease tray. Entering cards are recorded in
 * cardsEntered and, if correct, in matchingCard (and matchingCard2 for the one prompt that needs
 * two cards here). Once both trays hold their cards, a full set of matches advances board.index
 * and translates the next prompt. A missing match plays the wrong sound instead. Either outcome
 * calls resetCards, which returns every card of both trays to its respawn and clears the shared
 * match state on both checkers.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using VXR.Auth.User;
using UnityEngine.Events;

public class CheckSystem : MonoBehaviour
{
    /// <summary>
    /// Key of the prompt now shown. It is compared with each DiseaseData.TranslationKey to find the
    /// current disease, and one specific value switches the trigger into two-card mode.
    /// </summary>
    private string textBoxKey = "";
    public TextMeshProUGUI textbox;
    public TextMeshProUGUI hint;
    public CheckDisease checkDisease;
    public BoardSymptoms board;
    /// <summary>
    /// Cards that resetCards sends home; each card is paired with the respawn Transform that has
    /// exactly the same name.
    /// </summary>
    public List<GameObject> cards;
    /// <summary>
    /// Cards now inside the trigger; the added card counts before the result is judged, exit
    /// removes it, and resetCards clears it.
    /// </summary>
    public List<GameObject> cardsEntered;
    public List<Transform> cardRespawns;

    /// <summary>
    /// Entered card judged correct for the current disease; null means no correct card is in this
    /// tray.
    /// </summary>
    public GameObject matchingCard;
    /// <summary>
    /// Second correct card, used only in two-card mode.
    /// </summary>
    public GameObject matchingCard2;

    public AudioSource correctAnswer;
    public AudioSource wrongAnswer;
    public AudioSource gameComplete;

    public UnityEvent complete;     //Lesson complete
    void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Card")
        {
            // Two-card prompt: this tray takes up to two cards, so the success and failure checks
            // wait for a count of two.
            if (textBoxKey == "cysavo_healthsci_inst_vital_signs_1_2")
            {                                                                                           //Diastolic/Systolic checkpoint
                // A third card is moved to the respawn whose name equals its own and made
                // kinematic so it stays there; a card with no same-named respawn is left where it
                // is.
                if (cardsEntered.Count == 2)													    // Can only enter ONE additional card for the answer (left tray)
                {
                    foreach (Transform respawn in cardRespawns)
                    {                                                                               // Respawn Extra Cards
                        if (other.name == respawn.name)
                        {
                            other.transform.position = respawn.position;
                            other.transform.rotation = respawn.rotation;
                            other.GetComponent<Rigidbody>().isKinematic = true;
                        }
                    }
                }
                else
                {
                    cardsEntered.Add(other.gameObject);

                    // Finds the disease whose key matches the prompt. The card is correct only if
                    // it is one of the board's system cards, its data System equals the disease
                    // System, and its data asset's name also equals that System.
                    foreach (DiseaseData data in board.diseases)
                    {
                        if (textBoxKey == data.TranslationKey)
                        {
                            foreach (GameObject org in board.systemCards)
                            {
                                if (other.gameObject == org && org.GetComponent<CardDiseaseData>().data.System == data.System
                                                && org.GetComponent<CardDiseaseData>().data.name == data.System)
                                {
                                    matchingCard = other.gameObject;

                                    Debug.Log("System Match");
                                    Debug.Log(other.gameObject.GetComponent<CardDiseaseData>().cardText.text);
                                    LabReport.Instance.AddWithTimeStamp("Student correctly identified " + other.gameObject.GetComponent<CardDiseaseData>().cardText.text +
                                                                        "\n");
                                }
                                else if (other.gameObject == org && org.GetComponent<CardDiseaseData>().data.name == "Digestive")
                                {
                                    matchingCard2 = other.gameObject;

                                    Debug.Log("System Match 2");
                                    Debug.Log(other.gameObject.GetComponent<CardDiseaseData>().cardText.text);
                                    LabReport.Instance.AddWithTimeStamp("Student correctly identified " + other.gameObject.GetComponent<CardDiseaseData>().cardText.text +
                                                                        "\n");
                                }
                            }
                        }
                    }
                }

                // Success needs this tray's two matches plus the paired tray's match.
                if (matchingCard != null && matchingCard2 != null && checkDisease.matchingCard != null)     // Checks if both cards are correct
                {
                    if (cardsEntered.Count == 2 && checkDisease.cardsEntered.Count != 0)                    // Checks if right amount of cards entered
                    {
                        // On the last disease nothing advances; with 5 diseases and index 4, 4 + 1
                        // >= 5 so completion plays and the method returns.
                        if (board.index + 1 >= board.diseases.Count)
                        {
                            textBoxKey = "cysavo_healthsci_lesson_completed";
                            VXRLTranslationHandler.Translate(textbox, textBoxKey);
                            gameComplete.Play();
                            complete?.Invoke();

                            return;
                        }

                        correctAnswer.Play();
                        // Index is advanced before the key is read so the text shows the next
                        // disease.
                        board.index += 1;

                        textBoxKey = board.diseases[board.index].TranslationKey;
                        VXRLTranslationHandler.Translate(textbox, textBoxKey);

                        Debug.Log(matchingCard.name + matchingCard2);

                        // The paired checker's correct card is hidden before resetCards nulls the
                        // reference to it.
                        checkDisease.matchingCard.SetActive(false);

                        resetCards();
                        matchingCard2 = null;

                        // The hint belongs to the two-card prompt, so it is hidden on leaving it.
                        hint.gameObject.SetActive(false);

                        return;
                    }

                }
                else if (cardsEntered.Count == 2 && checkDisease.cardsEntered.Count != 0 && (matchingCard == null || checkDisease.matchingCard == null || matchingCard2 == null))      // Checks if incorrect
                {
                    wrongAnswer.Play();

                    resetCards();
                    matchingCard2 = null;
                    return;
                }
            }
            else
            {

                // Single-card mode: any card after the first is sent back to its respawn.
                if (cardsEntered.Count != 0)                                                      // Can only enter ONE card (left tray)
                {
                    foreach (Transform respawn in cardRespawns)
                    {                                                                               // Respawn Extra Cards
                        if (other.name == respawn.name)
                        {
                            other.transform.position = respawn.position;
                            other.transform.rotation = respawn.rotation;
                            other.GetComponent<Rigidbody>().isKinematic = true;
                        }
                    }
                }
                else
                {
                    cardsEntered.Add(other.gameObject);

                    foreach (DiseaseData data in board.diseases)
                    {
                        if (textBoxKey == data.TranslationKey)
                        {
                            foreach (GameObject org in board.systemCards)
                            {
                                // Same matching rule as the two-card branch.
                                if (other.gameObject == org && org.GetComponent<CardDiseaseData>().data.System == data.System
                                                && org.GetComponent<CardDiseaseData>().data.name == data.System)
                                {
                                    matchingCard = other.gameObject;                                // Matching answer card

                                    Debug.Log("System Match");
                                    Debug.Log(other.gameObject.GetComponent<CardDiseaseData>().cardText.text);
                                    LabReport.Instance.AddWithTimeStamp("Student correctly identified " + other.gameObject.GetComponent<CardDiseaseData>().cardText.text +
                                                                        "\n");
                                }
                            }
                        }
                    }
                }

                // Both trays hold a card and both have a match, so this answer is correct.
                if (matchingCard != null && checkDisease.matchingCard != null && cardsEntered.Count != 0 && checkDisease.cardsEntered.Count != 0)     // Checks if both cards are correct
                {
                    if (board.index + 1 >= board.diseases.Count)                                    // If last answer
                    {
                        textBoxKey = "cysavo_healthsci_lesson_completed";
                        VXRLTranslationHandler.Translate(textbox, textBoxKey);
                        gameComplete.Play();
                        complete?.Invoke();

                        return;
                    }

                    correctAnswer.Play();
                    board.index += 1;                                                               // Correct answer, go to next question
                    textBoxKey = board.diseases[board.index].TranslationKey;
                    VXRLTranslationHandler.Translate(textbox, textBoxKey);
                    // Shows the hint when the next prompt is the two-card one.
                    if (textBoxKey == "cysavo_healthsci_inst_vital_signs_1_2")
                    {
                        hint.gameObject.SetActive(true);
                    }

                    Debug.Log(matchingCard.name);

                    checkDisease.matchingCard.SetActive(false);                                     // Deactivate matching card from left 
                    resetCards();

                    return;
                }
                else if (cardsEntered.Count != 0 && checkDisease.cardsEntered.Count != 0 && (matchingCard == null || checkDisease.matchingCard == null))      // Checks if incorrect
                {
                    if (matchingCard != null)
                    {
                        Debug.Log("Match: " + matchingCard.name);
                    }
                    if (checkDisease.matchingCard != null)
                    {
                        Debug.Log("Match: " + checkDisease.matchingCard.name);
                    }
                    wrongAnswer.Play();
                    resetCards();

                    return;
                }
            }
        }
    }

    /// <summary>
    /// Removes leaving cards from cardsEntered. The match references are cleared by object
    /// identity, so they drop only when that exact card leaves.
    /// </summary>
    void OnTriggerExit(Collider other)
    {
        if (other.tag == "Card")
        {
            cardsEntered.Remove(other.gameObject);
        }
        if (matchingCard != null)
        {

            if (matchingCard == other.gameObject)
            {
                matchingCard = null;
            }
        }

        if (matchingCard2 != null)
        {
            if (matchingCard2 == other.gameObject)
            {
                matchingCard2 = null;
            }
        }
    }
    
    /// <summary>
    /// Clears match state on both checkers, then teleports every card of both trays to its
    /// same-named respawn and freezes it kinematic. Both entered lists are emptied last, so any
    /// later exit removals find nothing to remove.
    /// </summary>
    void resetCards()
    {
        Debug.Log("Reset System cards");
        matchingCard = null;
        matchingCard2 = null;
        checkDisease.matchingCard = null;

        foreach (GameObject card in cards)
        {
            foreach (Transform re in cardRespawns)
            {
                if (card.name == re.name)
                {
                    card.transform.position = re.position;
                    card.transform.rotation = re.rotation;
                    card.GetComponent<Rigidbody>().isKinematic = true;
                }
            }
        }

        foreach (GameObject card in checkDisease.cards)
        {
            foreach (Transform re in checkDisease.cardRespawns)
            {
                if (card.name == re.name)
                {
                    card.transform.position = re.position;
                    card.transform.rotation = re.rotation;
                    card.GetComponent<Rigidbody>().isKinematic = true;
                }
            }
        }

        cardsEntered.Clear();
        checkDisease.cardsEntered.Clear();
    }
}
