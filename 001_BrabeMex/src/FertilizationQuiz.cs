/*
 * Runs a multiple-choice quiz panel: Start hides it, gives each entry a distinct random answer and
 * subscribes to their clicks. OpenQuiz and CloseQuiz scale and fade the panel; they run from the
 * test buttons or from the radius handlers when the collider is tagged Player. A correct click
 * locks every entry, raises OnAnswerCorrect and, two seconds later, switches to the fun-facts
 * page. A wrong click raises OnAnswerIncorrect with the configured subtitle and leaves the entries
 * clickable.
 */
using Gasimo.Subtitles;
using NaughtyAttributes;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using SELSABEX.Subtitles;

public class FertilizationQuiz : MonoBehaviour
{
    [Header("Quiz")]
    [SerializeField] private GameObject quizParent;
    [SerializeField] private FertilizationQuizEntry[] entries;
    [SerializeField] private List<FertilizationQuizAnswer> answers;
    [SerializeField] private string quizTitle;

    [Header("Pages")]
    [SerializeField] private GameObject quizPage;
    [SerializeField] private GameObject funFactsPage;
    [SerializeField] private float quizPageFlyOffDuration = 0.5f;
    [SerializeField] private Transform quizOutOfTheWayTransform;
    [SerializeField] private TextMeshProUGUI funFactHeaderText;
    [SerializeField] private TextMeshProUGUI funFactBodyText;
    [SerializeField] private float fadeDuration = 0.5f;
    [SerializeField] private float delayBetweenFades = 1f;

    [Header("Subtitle")]
    [SerializeField] private SubtitleSequenceData incorrectAnswerSubtitle;
    [SerializeField] private FertilizationSubtitleSO incorrectAnswerSubtitleSO;

    // delegate methods:
    public delegate void OnAnswerCorrectDelegate(string quizTitle, string answerLabel);
    public OnAnswerCorrectDelegate OnAnswerCorrect;

    public delegate void OnAnswerIncorrectDelegate(SubtitleSequenceData subtitle, FertilizationSubtitleSO subtitleSO, string quizTitle, string answerLabel);
    public OnAnswerIncorrectDelegate OnAnswerIncorrect;

    [Header("Audio")]
    [SerializeField] private AudioSource correctAudioSource;
    [SerializeField] private AudioSource incorrectAudioSource;

    [Header("Animation Settings")]
    [SerializeField] private float animationDuration = 0.5f;
    [SerializeField] private Vector3 scaleFrom = Vector3.zero;
    [SerializeField] private Vector3 scaleTo = Vector3.one;

    /// <summary>
    /// Found or added in Start; OpenQuiz and CloseQuiz fade it, so they rely on Start having run.
    /// </summary>
    private CanvasGroup quizCanvasGroup;

    [Button("Open Quiz")]
    private void OpenQuizTest()
    {
        OpenQuiz();
    }

    [Button("CloseQuiz")]
    private void CloseQuizTest()
    {
        CloseQuiz();
    }

    private void Start()
    {
        quizParent.SetActive(false);
        quizCanvasGroup = quizParent.GetComponent<CanvasGroup>();

        if (quizCanvasGroup == null)
        {
            quizCanvasGroup = quizParent.AddComponent<CanvasGroup>();
        }

        quizCanvasGroup.alpha = 0f;
        quizParent.transform.localScale = scaleFrom;

        InitializeEntries();

        foreach (FertilizationQuizEntry entry in entries)
        {
            entry.OnClickAnswer += OnClickAnswer;
        }

        // The flag lives on the shared ScriptableObject asset rather than on this component, so it
        // is cleared each time Start runs.
        incorrectAnswerSubtitleSO.hasBeenAddedToTranscript = false;
    }

    private void OnEnterQuizRadius(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            OpenQuiz();
        }
    }

    public void OpenQuiz()
    {
        quizParent.SetActive(true);
        quizParent.transform.localScale = scaleFrom;
        // Resetting scale and alpha first makes each open start from the hidden state.
        quizCanvasGroup.alpha = 0f;

        // Scale In
        LeanTween.scale(quizParent, scaleTo, animationDuration).setEase(LeanTweenType.easeOutBack);

        // Fade In
        LeanTween.alphaCanvas(quizCanvasGroup, 1f, animationDuration);
    }

    private void OnClickAnswer(FertilizationQuizAnswer answer, bool correct)
    {
        if (correct)
        {
            foreach (FertilizationQuizEntry entry in entries)
            {
                entry.SetButtonInteractive(false);
            }

            correctAudioSource.Play();
            OnAnswerCorrect?.Invoke(quizTitle, answer.label);

            // Entries are locked first so no further click can fire while the fun facts are
            // pending.
            StartCoroutine(WaitToShowFunFacts(2));
        }
        else
        {
            // Entries stay interactive, so the player can try another answer.
            OnAnswerIncorrect?.Invoke(incorrectAnswerSubtitle, incorrectAnswerSubtitleSO, quizTitle, answer.label);
            incorrectAudioSource.Play();
        }
    }

    private void OnExitQuizRadius(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            CloseQuiz();
        }
    }

    private void CloseQuiz()
    {
        // Scale Out
        LeanTween.scale(quizParent, scaleFrom, animationDuration).setEase(LeanTweenType.easeInBack);

        // Fade Out
        LeanTween.alphaCanvas(quizCanvasGroup, 0f, animationDuration).setOnComplete(() => {
            // Deactivating only after the fade completes keeps the panel visible while it scales
            // and fades out.
            quizParent.SetActive(false);
        });
    }

    private void InitializeEntries()
    {
        // Each pick is removed from answers, so no answer is used twice, and answers must hold at
        // least as many items as there are entries. For example, 4 answers and 3 entries draw from
        // 4, 3, then 2 choices and leave one unused; with too few, Random.Range(0, 0) returns 0
        // and indexing the empty list throws.
        for(int i = 0; i < entries.Length; i++)
        {
            int randomAnswer = Random.Range(0, answers.Count);
            entries[i].InitializeEntry(answers[randomAnswer]);

            answers.Remove(answers[randomAnswer]);
        }
    }

    IEnumerator WaitToShowFunFacts(int seconds)
    {
        yield return new WaitForSeconds(seconds);
        ShowFunFacts();
    }
    
    /// <summary>
    /// Chains the tweens: the quiz page slides 10 world units along x, then quizParent moves to
    /// quizOutOfTheWayTransform's local position, then the pages swap and the header fades in, then
    /// after delayBetweenFades the body fades in. With the defaults that is 0.5 + 0.5 + 0.5 + 1 +
    /// 0.5 = 3 seconds.
    /// </summary>
    public void ShowFunFacts()
    {
        // Move quiz text off current position

        Vector3 destination = quizPage.transform.position + new Vector3(10, 0 , 0);

        LeanTween.move(quizPage, destination, quizPageFlyOffDuration).setEase(LeanTweenType.easeInOutQuad).setOnComplete(() =>
        {
            // Move quiz transform into view for player
            LeanTween.moveLocal(this.quizParent.gameObject, quizOutOfTheWayTransform.localPosition, quizPageFlyOffDuration).setEase(LeanTweenType.easeInOutQuad).setOnComplete(() =>
            {
                funFactsPage.SetActive(true);
                quizPage.SetActive(false);

                // Text starts invisible so the fades below reveal it from zero.
                funFactHeaderText.alpha = 0f;
                funFactBodyText.alpha = 0f;

                // Fade in and out alphas of text
                LeanTween.value(funFactsPage, 0, 1, fadeDuration)
                    .setOnUpdate((float alpha) => { funFactHeaderText.alpha = alpha; })
                    .setOnComplete(() =>
                    {
                        LeanTween.value(funFactsPage, 0, 1, fadeDuration)
                            .setOnUpdate((float alpha) => { funFactBodyText.alpha = alpha; })
                            .setDelay(delayBetweenFades);
                    });
            });
        });
    }
}
