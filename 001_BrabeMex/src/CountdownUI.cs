using System;
using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// Displays a countdown from 3 to 1, then "Go!" on a TMP_Text component.
/// </summary>
public class CountdownUI : MonoBehaviour
{
    /// <summary>
    /// Read once in Awake. Changes made later only affect the final "Go!" wait.
    /// </summary>
    [SerializeField] private float interval = 1f;         // time between numbers

    [SerializeField] private TMP_Text countdownText;
    private WaitForSeconds waitInterval;

    public event Action OnCountdownFinished;

    private void Awake()
    {
        waitInterval = new WaitForSeconds(interval);
    }

    /// <summary>
    /// The countdown restarts every time the object is enabled, and it hides itself when it
    /// finishes.
    /// </summary>
    private void OnEnable()
    {
        StartCoroutine(CountdownRoutine());
    }

    private IEnumerator CountdownRoutine()
    {
        // Show 3, 2, 1
        for (int count = 3; count > 0; count--)
        {
            countdownText.text = count.ToString();
            // The cached WaitForSeconds is reused to avoid allocating one per number.
            yield return waitInterval;
        }

        // Show “Go!” briefly
        countdownText.text = "Go!";
        yield return new WaitForSeconds(interval);

        // Signal end and hide
        OnCountdownFinished?.Invoke();
        gameObject.SetActive(false);
    }
}
