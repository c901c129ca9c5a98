/*
 * Plays two internal-dialogue clips on successive calls: TTS clip 7 first, then clip 8, then
 * nothing.
 */
using UnityEngine;

public class InternalDialogueTracker : MonoBehaviour
{
    [SerializeField] private TTSManager ttsManager;
    int dialogueTracker;
    bool activated;
    
    /// <summary>
    /// Step 1 is tested before step 0, so the call that plays clip 7 doesn't also play clip 8 in
    /// the same call.
    /// </summary>
    public void TriggerInternalDialogue()
    {
        if(dialogueTracker == 1 && activated)
        {
            ttsManager.PlayTTS(8);
            activated = false;
            dialogueTracker = 2;
        }
        if(dialogueTracker == 0 && !activated)
        {
         
            ttsManager.PlayTTS(7);
           
            activated = true;
            dialogueTracker = 1;
 
        }
    }
}
