using UnityEngine;
using UnityEngine.Playables;

public class TimelineRestart : MonoBehaviour
{
    public PlayableDirector playableDirector;

    /// <summary>
    /// Stop, then rewind and Evaluate, so the start-of-timeline pose is applied before playback
    /// restarts.
    /// </summary>
    public void RestartDirector()
    {
        if (playableDirector != null)
        {
            playableDirector.Stop();
            playableDirector.time = 0; // Reset time
            playableDirector.Evaluate(); // Applies state at time=0
            playableDirector.Play();   // Plays from start
        }
    }
    
    /// <summary>
    /// Evaluate runs before Stop so the scene is left showing the state at time 0 rather than
    /// whatever it was when stopped.
    /// </summary>
    public void StopAndSetToZero()
    {
        if (playableDirector != null)
        {
            playableDirector.time = 0; // Reset time
            playableDirector.Evaluate(); // Applies state at time=0
            playableDirector.Stop(); 
        }
    }
}
