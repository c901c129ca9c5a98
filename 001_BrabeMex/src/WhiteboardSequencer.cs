using UnityEngine;
using UnityEngine.Android;

public class WhiteboardSequencer : MonoBehaviour
{
    public GameObject[] frames;

    public GameObject back;
    public GameObject forward;
    private int activeFrame;

    /// <summary>
    /// The index is clamped, so a step past either end stops on the first or last frame, and the
    /// nav buttons hide there.
    /// </summary>
    public void Advance(int step)
    {
        activeFrame = Mathf.Clamp(activeFrame + step, 0, frames.Length - 1);

        for (int i = 0; i < frames.Length; i++)
        {
            frames[i].SetActive(i == activeFrame);
        }
        back.SetActive(activeFrame != 0);
        forward.SetActive(activeFrame != frames.Length - 1);
    }

    public void ResetSequence()
    {
        // Hides only the current frame, so any other frame left active stays on. activeFrame is
        // set back to the first frame here.
        frames[Mathf.Min(frames.Length - 1, activeFrame)].SetActive(false);
        activeFrame = 0;
        frames[0].SetActive(true);
        forward.SetActive(true);
        back.SetActive(false);
    }
}
