/*
 * Grades the matching cards once every card has a button pushed. Cards whose choice matches are
 * hidden, and the rest are dimmed and reset for another try. CheckAllButtonsPushed is the entry
 * point. When fifteen cards are hidden in one grading pass, it shows a completion message, plays
 * the clip and raises complete.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Events;

public class SystemMatchingManager : MonoBehaviour
{
    public List<GameObject> systemMatchingCards;
    public Material litButtonMat;
    public Material dimButtonMat;

    int numCards;
    int cardsInactive;

    [SerializeField]
    TextMeshProUGUI content;

    [SerializeField]
    AudioSource audioSource;

    [SerializeField]
    AudioClip audioClip;

    public UnityEvent complete;

    // Start is called before the first frame update
    void Start()
    {
        // The count is taken once in Start, so cards added to the list later are not counted.
        numCards = systemMatchingCards.Count;
    }

    public void CheckAllButtonsPushed()
    {
        int numButtonsPushed = 0;

        foreach (GameObject card in systemMatchingCards)
        {
            if (card.GetComponent<SystemMatching>().cvButtonPushed == true
                || card.GetComponent<SystemMatching>().prButtonPushed == true)
            {
                numButtonsPushed++;
            }
        }

        if(numButtonsPushed == numCards)
        {
            CheckSystemMatches();
        }
    }

    void CheckSystemMatches()
    {
        // This counter is reset on every pass. Hidden cards stay in the list with their flags
        // still set, so they are counted again each time.
        cardsInactive = 0;

        foreach (GameObject card in systemMatchingCards)
        {
            if (card.GetComponent<SystemMatching>().systemMatch == true)
            {
                card.SetActive(false);
                cardsInactive++;
            }
            else
            {
                card.GetComponent<SystemMatching>().cvButtonMesh.GetComponent<MeshRenderer>().material = dimButtonMat;
                card.GetComponent<SystemMatching>().cvButtonPushed = false;
                card.GetComponent<SystemMatching>().prButtonMesh.GetComponent<MeshRenderer>().material = dimButtonMat;
                card.GetComponent<SystemMatching>().prButtonPushed = false;
            }
        }

        // Completion needs exactly 15 matched cards, whatever numCards is.
        if (cardsInactive == 15)
        {
            content.text = "Congratulations! \n You have completed the lesson!";
            audioSource.PlayOneShot(audioClip);
            complete?.Invoke();
        }


    }
}
