/*
 * Drives nine optional status indicator objects for an AI character, each shown or hidden by its
 * own setter. The setters are independent: turning one on never clears another, so a caller that
 * wants a single visible state must switch the others off itself or call ResetIndicators first.
 * Start hides every indicator so nothing shows before the first status update.
 */
using UnityEngine;

public class AIStatusHelper : MonoBehaviour {
    [SerializeField]
    private GameObject muteIndicator;
    [SerializeField]
    private GameObject deafIndicator;
    [SerializeField]
    private GameObject canHearIndicator;
    [SerializeField]
    private GameObject hearIndicator;
    [SerializeField]
    private GameObject talkIndicator;
    [SerializeField]
    private GameObject interruptIndicator;
    [SerializeField]
    private GameObject thinkingIndicator;
    [SerializeField]
    private GameObject aiErrorIndicator;
    [SerializeField]
    private GameObject ttsErrorIndicator;

    /// <summary>
    /// Runs once before the first frame, so indicators left active in the scene start hidden.
    /// </summary>
    private void Start() {
        ResetIndicators();
    }

    /// <summary>
    /// Hides all nine indicators; any left unassigned in the inspector fails Unity's object check
    /// and is skipped rather than throwing.
    /// </summary>
    public void ResetIndicators() {
        if (interruptIndicator) interruptIndicator.SetActive(false);
        if (muteIndicator) muteIndicator.SetActive(false);
        if (deafIndicator) deafIndicator.SetActive(false);
        if (hearIndicator) hearIndicator.SetActive(false);
        if (canHearIndicator) canHearIndicator.SetActive(false);
        if (talkIndicator) talkIndicator.SetActive(false);
        if (thinkingIndicator) thinkingIndicator.SetActive(false);
        if (ttsErrorIndicator) ttsErrorIndicator.SetActive(false);
        if (aiErrorIndicator) aiErrorIndicator.SetActive(false);
    }

    /// <summary>
    /// Like every setter below, it changes only its own indicator and does nothing when that field
    /// is unassigned.
    /// </summary>
    public void SetCanHear(bool canHear) {
        if (canHearIndicator) canHearIndicator.SetActive(canHear);
       
    }

    public void SetInterrupt(bool interrupt)
    {
        if (interruptIndicator) interruptIndicator.SetActive(interrupt);
       
    }

    public void SetMute(bool mute)
    {
        if (muteIndicator) muteIndicator.SetActive(mute);
    }

    public void SetDeaf(bool deaf)
    {
        if (deafIndicator) deafIndicator.SetActive(deaf);
     
    }

    public void SetHear(bool hear)
    {
        if (hearIndicator) hearIndicator.SetActive(hear);
      
    }

    public void SetTalk(bool talk)
    {
        if (talkIndicator) talkIndicator.SetActive(talk);
   
    }

    public void SetThinking(bool thinking)
    {
        if (thinkingIndicator) thinkingIndicator.SetActive(thinking);

    }

    public void SetTTSError(bool error)
    {
        if (ttsErrorIndicator) ttsErrorIndicator.SetActive(error);
     
    }

    public void SetAIError(bool error)
    {
        if (aiErrorIndicator) aiErrorIndicator.SetActive(error);
    }
}
