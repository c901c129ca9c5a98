/*
 * Loads an incoming video call into an NPCSimplePrompt and speaks it when the page opens.
 * HandlePageEvent fires CallRecieved and the open-page or closed-page variant, sets the caller's
 * voice and text through StartMessage, and stores startOnPageOpen. OpenPage resets the caller's
 * input and passes that stored flag to SpeakTheText. ClosePage passes false.
 */
using UnityEngine;
using UnityEngine.Events;
using DorsaVel;
using SELSABEXTranslation = VXRLTranslation;


public class EasyFlow_VideoChatPage : BaseTabletPage
{
    public NPCSimplePrompt Caller;

    [Header("Fires when a Video Call event comes in.")]
    public UnityEvent CallRecieved;

    [Header("Fires when a Video Call event comes in, but only if the page is currently open. Good for sound effects n' stuff.")]
    public UnityEvent CallRecieved_PageOpen;

    [Header("Fires when a Video Call event comes in, but only if the page is closed. Good for Notifications!")]
    public UnityEvent CallRecieved_PageClosed;

    /// <summary>
    /// Keeps the latest call's startOnPageOpen value; it is false until a call arrives.
    /// </summary>
    private bool speakOnPageOpen;


    public override void HandlePageEvent(BaseTabletEvent incomingEvent)
    {
        // Listen for the environment sending the page a Video Call Event
        if (incomingEvent is EasyFlow_VideoChatMessage call)
        {
            Debug.LogError(name + string.Format(" Recieved a video chat! Their voice profile is: {0}", call.voice));

            CallRecieved.Invoke();

            if (!IsPageOpen)
            {
                CallRecieved_PageClosed.Invoke();
            }

            if (IsPageOpen)
            {
                CallRecieved_PageOpen.Invoke();
            }

            StartMessage(call.voice, call.body);

            // Stored after the message is set, so it takes effect only at the next OpenPage.
            speakOnPageOpen = call.startOnPageOpen;
        }
    }


    public void StartMessage(int voice, string message)
    {
        Caller.voice = GetElementByIndex(voice);

        Caller.translation = SELSABEXTranslation.AsPlainText(message);
    }


    public NPCSimplePrompt.OAI_Voice GetElementByIndex(int index)
    {
        // Enum.GetValues lists the values in order of their underlying numbers, so the index
        // follows that order.
        NPCSimplePrompt.OAI_Voice[] enumValues = (NPCSimplePrompt.OAI_Voice[])System.Enum.GetValues(typeof(NPCSimplePrompt.OAI_Voice));
        // Out-of-range indexes are clamped; with six voices, 9 picks the last and -1 the first.
        index = Mathf.Clamp(index, 0, enumValues.Length - 1);
        return enumValues[index];
    }


    public override void OpenPage()
    {
        base.OpenPage();

        Caller.ResetInput();

        Caller.SpeakTheText(speakOnPageOpen);
    }


    public override void ClosePage()
    {
        base.ClosePage();

        Caller.SpeakTheText(false);
    }
}
