/*
 * Saves a timestamped PNG screenshot and plays a sound when the configured key (F1 by default) is
 * pressed.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.InputSystem;

public class FallbackCamera : MonoBehaviour
{
    [SerializeField] private Key screenshotKey = Key.F1;
    [SerializeField] private AudioSource audioSource;

    private void Update()
    {
        // When there is no keyboard, the null-conditional yields null and the check falls back to
        // false.
        if  (Keyboard.current?[screenshotKey].wasPressedThisFrame ?? false) 
        {
            ScreenCapture.CaptureScreenshot($"Screenshot_{System.DateTime.Now:yyyy-MM-dd_HH-mm-ss}.png");
            audioSource.Play();
        }
    }
}
