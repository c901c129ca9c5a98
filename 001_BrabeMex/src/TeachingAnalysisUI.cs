/*
 * Shows the results of the lecture analysis. It listens to LectureAnalysisManager events. The two
 * request events pass their pending tasks to the loading bar: rubric for the first half, summary
 * for the second. The two receive events fill the report texts. When the bar signals completion, a
 * coroutine waits one second, reveals the three side tabs and swaps the download page for the
 * summary page. An error event replaces the download middle section with an error page. Retry
 * restores it and asks the manager for the analysis again. The side tabs then switch among the
 * three report pages with a page-turn sound.
 */
using System.Collections;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TeachingAnalysisUI : MonoBehaviour
{
    [SerializeField] private InRoomPiloting inRoomPilotingRef;
    [SerializeField] private string moduleName;
    [SerializeField] private LectureAnalysisManager lectureAnalysisManager;
    [SerializeField] private TeachingSimLoadingBar loadingBar;
    [SerializeField] private TMP_Text summaryReportText;
    [SerializeField] private TMP_Text rubricReportText;

    [Header("UI Elements")]
    [SerializeField] private GameObject downloadMiddleSection;
    [SerializeField] private GameObject errorPage;
    [SerializeField] private TMP_Text errorText;
    [SerializeField] private Button retryButton;
    [SerializeField] private Button replayExperienceButton;
    [SerializeField] private Button summarySideTab;
    [SerializeField] private Button rubricSideTab;
    [SerializeField] private Button endSideTab;

    [Header("Pages")]
    [SerializeField] private GameObject downloadPage;
    [SerializeField] private GameObject summaryAnalysisPage;
    [SerializeField] private GameObject rubricAnalysisPage;
    [SerializeField] private GameObject endPage;

    [Header("Audio")]
    [SerializeField] private AudioSource pageTurnAudioSource;


    private void Awake()
    {
        // The handlers are subscribed in Awake so they are in place before anything in the scene
        // can start the analysis during its Start.
        lectureAnalysisManager.OnRequestRubricResponse += OnRequestRubricResponse;
        lectureAnalysisManager.OnRequestSummaryResponse += OnRequestSummaryResponse;
        lectureAnalysisManager.OnRecieveRubricStylePrompt += OnRecieveRubricStyleAnalysis;
        lectureAnalysisManager.OnRecieveSummaryStylePrompt += OnRecieveSummaryStyleAnalysis;
        lectureAnalysisManager.OnAnalysisGenerationError += OnAnalysisGenerationError;

        // OnReportLoadComplete is a plain Action, so a lambda is needed to start the coroutine
        // from it. Being anonymous, this subscription cannot be removed later.
        loadingBar.OnReportLoadComplete += () => StartCoroutine(OnReportLoadingFinished());

        retryButton.onClick.AddListener(RetryAnalysisGeneration);

        summarySideTab.onClick.AddListener(OnClickSummarySideTab);
        rubricSideTab.onClick.AddListener(OnClickRubricSideTab);
        endSideTab.onClick.AddListener(OnClickEndSideTab);

        replayExperienceButton.onClick.AddListener(ReplayModule);
    }

    private void OnRequestRubricResponse(Task rubricAwaitTask)
    {
        // The rubric task drives the bar from 0 towards 0.62, with a one-second lead-in before it.
        loadingBar.BeginFirstHalfLoad(rubricAwaitTask);
    }

    private void OnRequestSummaryResponse(Task summaryAwaitTask)
    {
        // The summary task drives the bar from 0.62 towards 0.9. Only a successful summary leads
        // to OnReportLoadComplete.
        loadingBar.BeginSecondHalfLoad(summaryAwaitTask);
    }

    private void OnRecieveRubricStyleAnalysis(string rubricStyleAnalysisText)
    {
        rubricReportText.text = rubricStyleAnalysisText;
    }

    private void OnRecieveSummaryStyleAnalysis(string summaryStyleAnalysisText)
    {
        summaryReportText.text = summaryStyleAnalysisText;
    }

    /// <summary>
    /// The one-second pause gives the bar's completed state time to stay on screen before the
    /// report pages appear.
    /// </summary>
    private IEnumerator OnReportLoadingFinished()
    {
        yield return new WaitForSeconds(1f);

        // These tabs are switched on only here, once the report has finished loading.
        summarySideTab.gameObject.SetActive(true);
        rubricSideTab.gameObject.SetActive(true);
        endSideTab.gameObject.SetActive(true);

        downloadPage.SetActive(false);
        summaryAnalysisPage.gameObject.SetActive(true);

        pageTurnAudioSource.Play();
    }

    private void OnAnalysisGenerationError(string errorMessage)
    {
        // The loading bar itself is not reset here, so it keeps whatever value and failure colour
        // it last had.
        downloadMiddleSection.SetActive(false);
        errorText.text = errorMessage;
        errorPage.SetActive(true);
    }

    private void RetryAnalysisGeneration()
    {
        // The download view is restored before the new request, so a further error event can swap
        // it out again.
        downloadMiddleSection.SetActive(true);
        errorPage.SetActive(false);
        lectureAnalysisManager.RetrieveAnalysis();
    }

    private void OnClickSummarySideTab()
    {
        // Each tab handler sets all three report pages explicitly, so exactly one page stays
        // visible whichever tab was shown before.
        summaryAnalysisPage.SetActive(true);
        rubricAnalysisPage.SetActive(false);
        endPage.SetActive(false);

        pageTurnAudioSource.Play();
    }

    private void OnClickRubricSideTab()
    {
        summaryAnalysisPage.SetActive(false);
        rubricAnalysisPage.SetActive(true);
        endPage.SetActive(false);

        pageTurnAudioSource.Play();
    }

    private void OnClickEndSideTab()
    {
        summaryAnalysisPage.SetActive(false);
        rubricAnalysisPage.SetActive(false);
        endPage.SetActive(true);

        pageTurnAudioSource.Play();
    }

    public void ReplayModule ()
    {
        // Sends the player back to the module named by the serialized moduleName, through the
        // piloting component.
        inRoomPilotingRef.PilotToModule(moduleName);
    }
}
