/*
 * Turns one quiz answer into a click handler. On click it tints its own Image according to
 * isCorrect, makes every AnswerButton in the scene non-interactable, then fades the quiz window
 * out and reveals the next UI object. The listener is registered in Start, so the Button and Image
 * must sit on the same GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class AnswerButton : MonoBehaviour
{
    [Header("Answer Settings")]
    [SerializeField] private bool isCorrect = false;

    [Header("Feedback Colors")]
    [SerializeField] private Color correctColor = Color.green;
    [SerializeField] private Color incorrectColor = Color.red;
    [SerializeField] private float fadeDuration = 1f;
    [Header("UI References")]
    [SerializeField] private CanvasGroup quizWindow;
    [SerializeField] private GameObject nextUIObject;

    private Button button;
    private Image buttonImage;

    private void Start()
    {
        button = GetComponent<Button>();
        buttonImage = GetComponent<Image>();
        button.onClick.AddListener(OnButtonClick);
    }

    private void OnButtonClick()
    {
        if (buttonImage != null)
        {
            buttonImage.color = isCorrect ? correctColor : incorrectColor;
        }

        Debug.Log(isCorrect ? "Correct Answer!" : "Incorrect Answer!");

        if (!isCorrect)
        {
            button.interactable = false;
        }

        // Finds every AnswerButton in the loaded scenes, so only one answer per quiz can be
        // chosen. Each found object needs its own Button component.
        DisableAllAnswerButtons();
        StartCoroutine(FadeOutQuizAndShowNext());
    }

    private void DisableAllAnswerButtons()
    {
        AnswerButton[] allButtons = FindObjectsByType<AnswerButton>(FindObjectsSortMode.None);

        foreach (AnswerButton ansButton in allButtons)
        {
            ansButton.GetComponent<Button>().interactable = false;
        }
    }

    /// <summary>
    /// Lerps alpha from its current value to 0 over fadeDuration seconds, one step per frame. With
    /// fadeDuration 1, a frame at 0.5 s leaves half the starting alpha. Lerp clamps t, so the last
    /// frame lands on 0 before the window is deactivated. If fadeDuration is 0 or less, the loop is
    /// skipped and the window is hidden at once. nextUIObject is shown even when no quizWindow is
    /// assigned.
    /// </summary>
    private IEnumerator FadeOutQuizAndShowNext()
    {
        if (quizWindow != null)
        {
            float startAlpha = quizWindow.alpha;
            float elapsedTime = 0f;

            while (elapsedTime < fadeDuration)
            {
                elapsedTime += Time.deltaTime;
                quizWindow.alpha = Mathf.Lerp(startAlpha, 0f, elapsedTime / fadeDuration);
                yield return null;
            }

            quizWindow.gameObject.SetActive(false);
        }

        if (nextUIObject != null)
        {
            nextUIObject.SetActive(true);
        }
    }
}
