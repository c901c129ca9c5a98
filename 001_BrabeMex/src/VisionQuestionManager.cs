/*
 * Runs a question round: a typewriter writes the question and the controls appear. CheckAnswer
 * then saves a screenshot, hides the controls and plays a win or lose sequence depending on
 * isCorrect. A win plays particles, animation and audio for set times, then resets the hint,
 * texts, counter and board and asks again. A loss plays its feedback, erases the board and shows
 * the controls again. After enough wrong answers it writes the hint, once per round.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VisionQuestionManager : MonoBehaviour
{
    [Header("Testing")]
    public bool isCorrect;
    /// <summary>
    /// Update polls this flag; setting it true asks the question on the next frame and then clears
    /// it, so each set triggers one ask.
    /// </summary>
    public bool readyToStart = false;

    [Header("Questions")]
    [SerializeField] TypewriterEffect questionWriter;
    private string currentQuestion = "y = 3x + 2";

    [Header("Correct")]
    public GameObject winObject;
    public AudioSource winAudio_0;
    public AudioSource winAudio_1;
    public AudioSource winAudio_2;
    public Animator winLoseAnim;
    [SerializeField] float celebrationTime = 5.0f;
    [SerializeField] float winLoseEndTime = 2.0f;
    /// <summary>
    /// Start fills this from this object and all its descendants, so only particle systems under
    /// this transform take part in the celebration.
    /// </summary>
    private List<ParticleSystem> celebrationParticleSystems = new List<ParticleSystem>();

    [Header("Incorrect")]
    public GameObject loseObject;
    public AudioSource loseAudio;
    [SerializeField] float loseTime = 3.0f;
    /// <summary>
    /// Counts wrong answers in the current round; reaching wrongAnswerLimit (2), on the second
    /// miss, shows the hint, and ResetQuestions sets it back to 0 after a win.
    /// </summary>
    int wrongAnswerCounter;
    int wrongAnswerLimit = 2;

    private string currentHint = "y = mx + b\r\n\r\nWhen x = 1:\r\n\r\ny = 3(1) + 2 = 5\r\n\r\nSo, the point (1,5) is on the line";
    private bool hintGiven;
    [Header("Hint")]
    public TypewriterEffect hintWriter;

    public GameObject hintHiderGO;
    public GameObject hintTextGO;

    [Header("Controls")]
    public PenDraw penDraw;
    public GameObject controlsGroup;

    public ScreenshotCapture screentshotCam;

    void Start()
    {
        // Collect the particle systems in the scene
        CollectParticleSystems(transform);
    }

    // Update is called once per frame
    void Update()
    {
        if(readyToStart)
        {
            AskCurrentQuestion();
            readyToStart = false;
        }
    }

    public void GetNextQuestion()
    {
        AskCurrentQuestion();
    }

    public void AskCurrentQuestion()
    {
        questionWriter.WriteText(currentQuestion);
        controlsGroup.SetActive(true);
    }

    public void CheckAnswer()
    {
        // Capture image of the answer
        screentshotCam.CaptureScreenshot();
        // The controls stay hidden until feedback ends: IncorrectAnswer shows them after loseTime,
        // and after a win ResetQuestions shows them by asking again.
        controlsGroup.SetActive(false);
        if(isCorrect)
        {
            StartCoroutine(CorrectAnswer());
        }
        else
        {
            StartCoroutine(IncorrectAnswer());
        }
    }

    IEnumerator CorrectAnswer()
    {
        winObject.SetActive(true);
        winLoseAnim.SetBool("WinActive", true);

        PlayAllParticlesSystems(true);
        winAudio_0.Play();
        winAudio_1.Play();
        winAudio_2.Play();

        yield return new WaitForSeconds(celebrationTime);

        PlayAllParticlesSystems(false);
        winLoseAnim.SetBool("WinActive", false);
        yield return new WaitForSeconds(winLoseEndTime);
        winAudio_1.Stop();
        winAudio_2.Stop();
        winObject.SetActive(false);

        ResetQuestions();
    }

    IEnumerator IncorrectAnswer()
    {
        wrongAnswerCounter++;

        loseObject.SetActive(true);
        winLoseAnim.SetBool("LoseActive", true);
        loseAudio.Play();
        
        yield return new WaitForSeconds(loseTime);
        winLoseAnim.SetBool("LoseActive", false);
        loseObject.SetActive(false);

        penDraw.EraseAll();
        controlsGroup.SetActive(true);

        // hintGiven stops a third or later wrong answer from rewriting the hint; only
        // ResetQuestions clears it.
        if(wrongAnswerCounter >= wrongAnswerLimit && !hintGiven)
        {
            GiveHint();
        }
    }

    void GiveHint()
    {
        hintGiven = true;
        hintHiderGO.SetActive(false);
        hintTextGO.SetActive(true);
        hintWriter.WriteText(currentHint);
    }

    void ResetQuestions()
    {
        hintTextGO.SetActive(false);
        hintHiderGO.SetActive(true);
        hintGiven = false;
        questionWriter.ClearText();
        hintWriter.ClearText();

        // Reset wrong counter
        wrongAnswerCounter = 0;

        penDraw.EraseAll();

        // Ask next question
        GetNextQuestion();
    }

    /// <summary>
    /// Walks the hierarchy depth-first, adding a transform's own system before those of its
    /// children.
    /// </summary>
    void CollectParticleSystems(Transform parent)
    {
        ParticleSystem particleSystem = parent.GetComponent<ParticleSystem>();
        if (particleSystem != null)
        {
            celebrationParticleSystems.Add(particleSystem);
        }

        foreach (Transform child in parent)
        {
            CollectParticleSystems(child);
        }
    }

    void PlayAllParticlesSystems(bool play)
    {
        foreach(var ps in celebrationParticleSystems)
        {
            if(play)
                ps.Play();
            else
                ps.Stop();
        }
    }
}
