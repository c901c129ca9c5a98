/*
 * Counts a quiz score up in fixed steps, firing a UnityEvent with a pause after each step, then
 * fires a perfect-score event when the earned score reaches the total. The total is recalculated
 * whenever QuizManager raises its start, reset or late-start events, and the earned score is read
 * from the manager when a tally is requested. In a synced quiz, only the owning Photon view
 * broadcasts the index and both scores by buffered telegram, and each client runs the same
 * coroutine. UI, TextMeshProUGUI and TextMeshPro texts show the running count by replacing a tag
 * in their first-seen text.
 */
using System;
using System.Collections;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using BrabeMex.QuizSystem;
using TelegramSystem;
using TMPro;

/// <summary>
/// One tally setup, chosen by index into EventArray: a step size, a per-step event, a final perfect
/// event and the wait after each step.
/// </summary>
[Serializable]
public class QuizScoreEvent
{
    [Tooltip("For each amount scored, fire the event")]
    public int scoreAmount;

    [Tooltip("Event to fire on interval")]
    public UnityEvent scoreEvent;

    [Tooltip("Event to fire when a perfect score is achieved")]
    public UnityEvent perfectScoreEvent;

    [Tooltip("Wait this long between events")]
    public float eventFireInterval = 1f;
}

public class QuizScoreEvents : MonoBehaviourPun, ILazyTelegram
{
	public int TotalScore;
    public int EarnedScore;
    public int TalliedScore;
    
    [Header("Display the Score Text, replacing tags with the numbers")]
    public string talliedScoreTag = "[SCORE_TALLY]";
    
    public bool debugOverride;
    public bool Triggered;
    
    [SerializeField] private QuizManager quizManager;

    [SerializeField] private QuizScoreEvent[] EventArray;

    /// <summary>
    /// Each cache is filled on the first display, so every later tally replaces the tag in the
    /// template again rather than in text where the tag is already gone.
    /// </summary>
    private string[] originalScoreText;
    private string[] originalScoreText2D;
    private string[] originalScoreText3D;
    
    public Text[] scoreText;
    public TextMeshProUGUI[] scoreText2D;
    public TextMeshPro[] scoreText3D;

    public void LazyRegister()
    {
        Telegram.Register( "ScoreNetworked", photonView, new Action<int, int, int>(FireEventAtIndexNetworked) );
    }

    private void DisplayScoreTally(int currentScore)
    {
        if (scoreText.Length > 0)
        {
	        // The template is captured only once, so text changed on these components afterwards
	        // is never picked up.
	        if (originalScoreText == null)
	        {
		        originalScoreText = new string[scoreText.Length];
		        for (int i = 0; i < scoreText.Length; i++)
		        {
			        originalScoreText[i] = scoreText[i].text;
		        }
	        }
	        
            for (int i = 0; i < scoreText.Length; i++)
            {
	            if (scoreText[i] == null)
	            {
		            Debug.LogError("HEY! You didn't put a score text object in " + gameObject.name);
	            }
	            
	            scoreText[i].text = originalScoreText[i];
                scoreText[i].text = originalScoreText[i].Replace(talliedScoreTag, currentScore.ToString());
            }
        }
        
        if (scoreText2D.Length > 0)
        {
	        if (originalScoreText2D == null)
	        {
		        originalScoreText2D = new string[scoreText2D.Length];
		        for (int i = 0; i < scoreText2D.Length; i++)
		        {
			        originalScoreText2D[i] = scoreText2D[i].text;
		        }
	        }
	        
            for (int i = 0; i < scoreText2D.Length; i++)
            {
	            if (scoreText2D[i] == null)
	            {
		            Debug.LogError("HEY! You didn't put a score text object in " + gameObject.name);
	            }

	            scoreText2D[i].text = originalScoreText2D[i].Replace(talliedScoreTag, currentScore.ToString());
            }
        }
        
        if (scoreText3D.Length > 0)
        {
	        if (originalScoreText3D == null)
	        {
		        originalScoreText3D = new string[scoreText3D.Length];
		        for (int i = 0; i < scoreText3D.Length; i++)
		        {
			        originalScoreText3D[i] = scoreText3D[i].text;
		        }
	        }
	        
            for (int i = 0; i < scoreText3D.Length; i++)
            {
	            if (scoreText3D[i] == null)
	            {
		            Debug.LogError("HEY! You didn't put a score text object in " + gameObject.name);
	            }

	            scoreText3D[i].text = originalScoreText3D[i].Replace(talliedScoreTag, currentScore.ToString());
            }
        }
    }

    private void OnEnable()
    {
        QuizManager.QuizStartEvent += QuizManager_QuizStartEvent;
        QuizManager.QuizResetEvent += QuizManager_QuizStartEvent;
        QuizManager.QuizLateStartEvent += QuizManager_QuizStartEvent;
    }

    private void QuizManager_QuizStartEvent(QuizManager obj)
    {
        if (!debugOverride)
        {
            // With debugOverride set, TotalScore keeps its Inspector value.
            TotalScore = QuizManager.CalculateTotalScore(quizManager.CurrentQuizSynced, true);
        }
    }

    private void OnDisable()
    {
        QuizManager.QuizStartEvent -= QuizManager_QuizStartEvent;
        QuizManager.QuizResetEvent -= QuizManager_QuizStartEvent;
        QuizManager.QuizLateStartEvent -= QuizManager_QuizStartEvent;
    }

    [NaughtyAttributes.Button()]
    public void FireFirstEventManual()
    {
	    FireEventAtIndex(0);
    }
    
    [NaughtyAttributes.Button()]
    public void FireFirstPerfectEventManual()
    {
	    EventArray[0].perfectScoreEvent.Invoke();
    }

    /// <summary>
    /// Runs on every client that receives the telegram, taking both scores from the sender and
    /// ignoring Triggered, so a local earlier tally does not stop it.
    /// </summary>
    private void FireEventAtIndexNetworked(int index, int earnedScoreNetworked, int perfectScoreNetworked)
    {
	    TalliedScore = 0;
	    EarnedScore = earnedScoreNetworked;
	    TotalScore = perfectScoreNetworked;
	    
	    Triggered = true;
	    
	    StartCoroutine(EventCycle(index));
    }

    //This will trigger the event in Instructor Controller. If there are multiple quizzes, it needs to manually trigger the correct corresponding score event manually
    //But why would you have multiple quizzes on a single button? Just use a separate Score Event script.
    public void FireEventAtIndex(int index)
    {
	    // Once Triggered is set, later requests are ignored; nothing here clears it.
	    if (Triggered)
		    return;
	    
	    if (!debugOverride)
	    {
		    EarnedScore = quizManager.Score;
	    }

	    //Hacky... network the quiz score events so people can get dopamine hits together.
	    if (quizManager.sync)
	    {
		    // A non-owner does nothing locally. RpcTarget.AllBuffered also delivers to the sender
		    // and to players who join later, so the owner's own tally also starts from the
		    // telegram.
		    if (photonView.IsMine)
		    {
			    photonView.SendTelegram("ScoreNetworked", RpcTarget.AllBuffered, index, EarnedScore, TotalScore);
		    }
	    }
	    else
	    {
	         // Tally resets to zero so the count starts over from the first step.
	         TalliedScore = 0;		
	         StartCoroutine(EventCycle(index));
	         Triggered = true;
	    }
    }

    [SerializeField] private bool fireDebugs;
    
    private IEnumerator EventCycle(int index)
    {
	    int incrementAmount = EventArray[index].scoreAmount;
		
	    // Steps run only while a whole step fits within the earned score, so an earned score below
	    // the step fires no step events at all.
	    for (int i = incrementAmount; i <= EarnedScore;  i += incrementAmount)
        {
		    TalliedScore = i;
		    DisplayScoreTally(TalliedScore);
		    if (fireDebugs)
		    {
			    Debug.Log("FIRE EVENT AT INTERVAL " + i + " OUT OF " + EarnedScore);
		    }
		    EventArray[index].scoreEvent.Invoke();
		    yield return new WaitForSeconds(EventArray[index].eventFireInterval);
        }

		//Make sure for a perfect score 
	    if (TalliedScore < EarnedScore)
	    {
		    TalliedScore = EarnedScore;
	    }

        //Hit the last high or reward event.
	    if (EarnedScore >= TotalScore)
	    {
		    EventArray[index].perfectScoreEvent.Invoke();
		    if (fireDebugs)
		    {
			    Debug.Log("FIRE PERFECT EVENT" + EarnedScore + " OUT OF " + TotalScore);
		    }
	    }

	    // Final refresh so the text shows the exact earned score rather than the last step.
	    DisplayScoreTally(TalliedScore);
	    yield return null;
    }
    
    private void Update()
    {
    }
}
