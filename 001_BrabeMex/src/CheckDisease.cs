/*
 * Scores a disease card dropped into this trigger zone against the disease currently shown on the
 * board, together with the system card or cards held by a paired CheckSystem zone. A card entering
 * an empty zone is recorded and, if it matches, kept in matchingCard; the answer is judged only
 * once both zones hold enough cards. A correct answer advances board.index and shows the next
 * disease, while a wrong answer plays a sound. Both outcomes call resetCards, which returns every
 * card in both zones to its respawn point. Solving the last disease shows the completion text and
 * raises complete.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class CheckDisease : MonoBehaviour
{
    public TextMeshProUGUI textbox;
    public CheckSystem checkSystem;
    public BoardSymptoms board;
    public List<GameObject> cards;
    public List<GameObject> cardsEntered;
    public List<Transform> cardRespawns;
    public GameObject matchingCard = null;
    /// <summary>
    /// Translation key this zone last put on the textbox. A card counts as a match only for the
    /// board disease whose key equals it.
    /// </summary>
    string textBoxKey = "";
    public AudioSource correctAnswer;
    public AudioSource wrongAnswer;
    public AudioSource gameComplete;

    public UnityEvent complete;

    void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Card")
        {

            // Only one disease card is judged at a time. A second card entering while one is
            // recorded is sent back to the respawn transform that shares its name and made
            // kinematic.
            if (cardsEntered.Count != 0)
            {
                foreach (Transform t in cardRespawns)
                {
                    if (other.name == t.name)
                    {
                        other.transform.position = t.position;
                        other.transform.rotation = t.rotation;
                        other.GetComponent<Rigidbody>().isKinematic = true;
                    }
                }
            }
            else
            {
                cardsEntered.Add(other.gameObject);

                // A match needs the card to be one of board.diseaseCards and to carry the same
                // Disease as the board entry for textBoxKey.
                foreach(DiseaseData d in board.diseases)
                {
                    if (textBoxKey == d.TranslationKey)
                    {
                        foreach (GameObject c in board.diseaseCards)
                        {
                            if (other.gameObject == c)
                            {
                                if (c.GetComponent<CardDiseaseData>().data.Disease == d.Disease)
                                {
                                    matchingCard = other.gameObject;
                                    Debug.Log("Disease Match");
                                    Debug.Log(other.gameObject.GetComponent<CardDiseaseData>().cardText.text);
                                    LabReport.Instance.AddWithTimeStamp("Student correctly identified " + other.gameObject.GetComponent<CardDiseaseData>().cardText.text + "\n");
                                }
                            }
                        }

                    }
                }
                // This prompt expects two system cards. It therefore needs matchingCard2 as well
                // and exactly two cards in the system zone, while other prompts need one.
                if(textBoxKey == "cysavo_healthsci_inst_vital_signs_1_2")
                {
                    if (matchingCard != null && checkSystem.matchingCard2 != null && checkSystem.matchingCard != null)
                    {

                        if (cardsEntered.Count != 0 && checkSystem.cardsEntered.Count == 2)
                        {

                            // With 3 diseases and index 2, 2 + 1 >= 3 ends the game here; the
                            // cards are not reset on this path.
                            if (board.index + 1 >= board.diseases.Count)
                            {
                                textBoxKey = "cysavo_healthsci_lesson_completed";
                                VXRLTranslationHandler.Translate(textbox, textBoxKey);
                                gameComplete.Play();
                                complete?.Invoke();
                                return;
                            }
                            correctAnswer.Play();
                            board.index += 1;
                            textBoxKey = board.diseases[board.index].TranslationKey;
                            VXRLTranslationHandler.Translate(textbox, textBoxKey);
                            Debug.Log(matchingCard.name);
                            // The correctly placed disease card is deactivated, taking it out of
                            // later rounds.
                            matchingCard.SetActive(false);
                            resetCards();
                            checkSystem.matchingCard2 = null;
                            // The hint shown for the two-system prompt is hidden once that prompt
                            // is solved.
                            checkSystem.hint.gameObject.SetActive(false);
                        }
                    }
                    else 
                    {
                        // A wrong answer is declared only when both zones hold enough cards. Until
                        // the system zone fills, nothing happens.
                        if (cardsEntered.Count != 0 && checkSystem.cardsEntered.Count == 2 && (matchingCard == null || checkSystem.matchingCard == null || checkSystem.matchingCard2 == null))
                        {
                            wrongAnswer.Play();
                            resetCards();
                            checkSystem.matchingCard2 = null;
                        }
                    }
                }
                else
                {
                    if (matchingCard != null && checkSystem.matchingCard != null)
                    {

                        if (cardsEntered.Count != 0 && checkSystem.cardsEntered.Count != 0)
                        {

                            if (board.index + 1 >= board.diseases.Count)
                            {
                                textBoxKey = "cysavo_healthsci_lesson_completed";
                                VXRLTranslationHandler.Translate(textbox, textBoxKey);
                                gameComplete.Play();

                                complete?.Invoke();

                                return;
                            }
                            correctAnswer.Play();
                            board.index += 1;
                            textBoxKey = board.diseases[board.index].TranslationKey;
                            VXRLTranslationHandler.Translate(textbox, textBoxKey);
                            // Moving on to the two-system prompt shows the CheckSystem hint.
                            if (textBoxKey == "cysavo_healthsci_inst_vital_signs_1_2")
                            {
                                checkSystem.hint.gameObject.SetActive(true);
                            }
                            Debug.Log(matchingCard.name);
                            matchingCard.SetActive(false);
                            resetCards();
                        }
                    }
                    else 
                    {
                        // Here one system card is enough to judge. The logs name whichever side
                        // did match.
                        if(cardsEntered.Count != 0 && checkSystem.cardsEntered.Count != 0 && (matchingCard == null || checkSystem.matchingCard == null))
                        {
                            if (matchingCard != null)
                            {
                                Debug.Log("Match: " + matchingCard.name);
                            }
                            if (checkSystem.matchingCard != null)
                            {
                                Debug.Log("Match: " + checkSystem.matchingCard.name);
                            }
                            wrongAnswer.Play();
                            resetCards();
                        }
                    }
                }
            } 
        }
    }
    /// <summary>
    /// A card leaving frees the zone for the next card. The match is dropped if the leaving object
    /// is the matched card, whatever its tag.
    /// </summary>
    void OnTriggerExit(Collider other)
    {
        if (other.tag == "Card")
        {
            cardsEntered.Remove(other.gameObject);
        }
        if (matchingCard != null && matchingCard == other.gameObject)
        {
            matchingCard = null;
        }
    }

    /// <summary>
    /// Clears the matches on both zones and puts every card listed on either side back at the
    /// respawn transform with the same name, made kinematic. It then empties both entered lists so
    /// the next card is accepted.
    /// </summary>
    void resetCards()
    {
        Debug.Log("Reset Disease cards");
        matchingCard = null;
        checkSystem.matchingCard = null;
        checkSystem.matchingCard2 = null;
        foreach (GameObject c in cards)
        {
            foreach (Transform t in cardRespawns)
            {
                if (c.name == t.name)
                {
                    c.transform.position = t.position;
                    c.transform.rotation = t.rotation;
                    c.GetComponent<Rigidbody>().isKinematic = true;
                }
            }
        }
        foreach (GameObject card in checkSystem.cards)
        {
            foreach (Transform t in checkSystem.cardRespawns)
            {
                if (card.name == t.name)
                {
                    card.transform.position = t.position;
                    card.transform.rotation = t.rotation;
                    card.GetComponent<Rigidbody>().isKinematic = true;
                }
            }
        }
        cardsEntered.Clear();
        checkSystem.cardsEntered.Clear();
    }
}
