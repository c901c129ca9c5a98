/*
 * Assembles a two-piece poster from pieces dropped into this trigger. Each piece is recognized by
 * name and hidden, and its in-place copy replaces the black placeholder. Each counts as a correct
 * answer on the quiz manager. Once both halves are in, the player speech clip plays once and the
 * place point sphere appears.
 */
using UnityEngine;

public class WomensRightsPosterTracker : MonoBehaviour
{
    [SerializeField] private GameObject TopWomensPoster;
    [SerializeField] private GameObject TopWomensPosterBlack;
    [SerializeField] private GameObject BottomWomensPoster;
    [SerializeField] private GameObject BottomWomensPosterBlack;
    [SerializeField] private WW2QuizManager quizManager;
    [SerializeField] private AudioSource playerSpeech;
    [SerializeField] private AudioClip clip;
    [SerializeField] private GameObject PlacePointSphere;
    private bool topPoster;
    private bool bottomPoster;

    private bool posterComplete;

    private void OnTriggerEnter(Collider other) {
        if(other.name == "TopWomensPoster")
        {
            // Hiding the dropped piece stops it from entering again and being counted twice.
            other.gameObject.SetActive(false);
            TopWomensPoster.SetActive(true);
            TopWomensPosterBlack.SetActive(false);
            quizManager.CorrectAnswer();
            topPoster = true;
        }

        if(other.name == "BottomWomensPoster")
        {
            other.gameObject.SetActive(false);
            BottomWomensPoster.SetActive(true);
            BottomWomensPosterBlack.SetActive(false);
            quizManager.CorrectAnswer();
            bottomPoster = true;
        }

        CheckCompletePoster();
    
    }
    private void CheckCompletePoster()
    {
        // posterComplete makes the completion steps run once, however many later entries call
        // this.
        if (!posterComplete && topPoster && bottomPoster)
        {
            playerSpeech.clip = clip;
            playerSpeech.Play();
            posterComplete = true;
            PlacePointSphere.SetActive(true);
        }
    }
    
    public bool IsPosterComplete()
    { 
        if (posterComplete)
            return true;

        else
            return false;
    }
}
