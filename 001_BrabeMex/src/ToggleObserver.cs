/*
 * Switches between observed and unobserved on each call. Turning observation on shows the camera
 * and interference pattern objects and calls ToggleMode(false), which the code notes as particle
 * mode. Turning it off hides both objects and calls ToggleMode(true). The state starts unobserved,
 * so the first call turns observation on.
 */
using UnityEngine;

public class ToggleObserver : MonoBehaviour
{
    [SerializeField] private GameObject Camera;
    [SerializeField] private GameObject InterferencePattern;
    [SerializeField] private ToggleWaveParticle toggleWaveParticle; // Reference to the other script

    private bool observer;

    public void ToggleObserverPattern()
    {
        if (!observer)
        {
            Camera.SetActive(true);
            InterferencePattern.SetActive(true);
            observer = true;
            toggleWaveParticle.ToggleMode(false); // Switch to particle pattern
        }
        else
        {
            Camera.SetActive(false);
            InterferencePattern.SetActive(false);
            observer = false;
            toggleWaveParticle.ToggleMode(true); // Switch to wave pattern
        }
    }
}
