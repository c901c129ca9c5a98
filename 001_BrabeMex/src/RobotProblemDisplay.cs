/*
 * Shows a robot's problem on a text label, or blanks it and flashes a translated "disconnected"
 * label until SetProblem is called again. The flashing is one coroutine, whose handle is kept so
 * it can be stopped.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class RobotProblemDisplay : MonoBehaviour
{
    [SerializeField] private TMP_Text problemText;
    [SerializeField] private TMP_Text disconnectText;

    private readonly VXRLTranslation disconnectedTranslation = new VXRLTranslation("common_disconnected").WithPrefix("_").WithSuffix("_").WithUppercase();
    private Coroutine disconnectedRoutine;

    public string CurrentText
    {
        get
        {
            if (problemText == null)
            {
                return string.Empty;
            }

            return problemText.text;
        }
    }

    public void SetProblem(string problem)
    {
        StopDisconnectedFlash();

        if (problemText != null)
        {
            problemText.text = problem;
        }
    }

    public void SetDisconnected()
    {
        // The null check stops repeated calls from starting several overlapping flash loops.
        if (disconnectedRoutine == null)
        {
            disconnectedRoutine = StartCoroutine(DisconnectedFlashRoutine());
        }
    }

    private IEnumerator DisconnectedFlashRoutine()
    {
        bool visible = true;

        if (problemText != null)
        {
            problemText.text = string.Empty;
        }

        // This loop never ends by itself; only StopDisconnectedFlash ends it.
        while (true)
        {
            if (disconnectText != null)
            {
                if (visible)
                {
                    VXRLTranslationHandler.TranslateImmediate(disconnectText,"common_disconnected", disconnectedTranslation);
                }
                else
                {
                    VXRLTranslationHandler.ClearImmediate(disconnectText);
                }
            }

            visible = !visible;
            // Switches every 0.4 seconds, so one full on/off cycle takes 0.8 seconds.
            yield return new WaitForSeconds(0.4f);
        }
    }

    private void StopDisconnectedFlash()
    {
        // Clears the label even when no flash is running, so SetProblem always leaves the
        // disconnect text empty.
        VXRLTranslationHandler.ClearImmediate(disconnectText);

        if (disconnectedRoutine != null)
        {
            StopCoroutine(disconnectedRoutine);
            disconnectedRoutine = null;
        }
    }
}
