/*
 * Renders one quiz answer button: hover tints the shadow and background, and a click reports the
 * assigned answer and its correctness to the quiz. After a click the background goes to the click
 * color and then to the correct or incorrect color. Every HoverUIEvent in hoverElements feeds the
 * same handlers.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using SELSABEX.Subtitles;

public class FertilizationQuizEntry : MonoBehaviour
{
    [SerializeField] private Color shadowHighlightColor;
    [SerializeField] private Color shadowDefaultColor;
    [SerializeField] private Color backgroundDefaultColor;
    [SerializeField] private Color backgroundHighlightColor;
    [SerializeField] private Color backgroundClickColor;
    [SerializeField] private Color backgroundCorrectColor;
    [SerializeField] private Color backgroundIncorrectColor;
    [SerializeField] private float lerpDuration = 0.2f;

    [SerializeField] private Image dropShadowImage;
    [SerializeField] private Image entryBackgroundImage;
    [SerializeField] private AudioSource hoverAudioSource;
    [SerializeField] private AudioSource clickAudioSource;
    [SerializeField] private TextMeshProUGUI label;
    [SerializeField] private HoverUIEvent[] hoverElements;

    public delegate void OnClickFertilizationAnswerDelegate(FertilizationQuizAnswer answer, bool isCorrectAnswer);
    public OnClickFertilizationAnswerDelegate OnClickAnswer;

    [HideInInspector] public FertilizationQuizAnswer assignedAnswer;

    private bool hasBeenClicked = false;
    private bool isHovering = false;
    /// <summary>
    /// Set to false by the quiz after a correct answer; only clicks check it, while hover is gated
    /// by hasBeenClicked.
    /// </summary>
    private bool isInteractable = true;

    void Start()
    {
        foreach (HoverUIEvent hover in hoverElements)
        {
            hover.OnHoverEnter += OnHoverEnter;
            hover.OnHoverExit += OnHoverExit;
            hover.OnClick += OnHoverElementClick;
            // Each element receives the whole array, itself included.
            hover.siblingHoverElements = hoverElements;
        }
    }

    void OnHoverEnter(HoverUIEvent element)
    {
        // isHovering keeps overlapping child elements from replaying the effect and sound; after a
        // click the result colors are left alone.
        if (!isHovering && !hasBeenClicked)
        {
            LeanTween.cancel(dropShadowImage.gameObject);
            isHovering = true;

            LeanTween.color(dropShadowImage.rectTransform, shadowHighlightColor, lerpDuration);
            LeanTween.color(entryBackgroundImage.rectTransform, backgroundHighlightColor, lerpDuration);

            hoverAudioSource.Play();
        }
    }

    void OnHoverExit(HoverUIEvent element)
    {
        if (isHovering && !hasBeenClicked)
        {
            LeanTween.cancel(dropShadowImage.gameObject);
            isHovering = false;

            LeanTween.color(dropShadowImage.rectTransform, shadowDefaultColor, lerpDuration);
            LeanTween.color(entryBackgroundImage.rectTransform, backgroundDefaultColor, lerpDuration);
        }
    }

    void OnHoverElementClick()
    {
        if (isInteractable)
        {
            // Invoked before the colors change, so the quiz may lock every entry during this call;
            // an incorrect entry stays interactable and can report again.
            OnClickAnswer?.Invoke(assignedAnswer, assignedAnswer.isCorrect);

            clickAudioSource.Play();
            hasBeenClicked = true;

            // Two halves of lerpDuration, 0.1 + 0.1 seconds with the default 0.2: first to the
            // click color, then to the result color.
            LeanTween.color(entryBackgroundImage.rectTransform, backgroundClickColor, lerpDuration / 2).setOnComplete(() =>
            {
                LeanTween.color(entryBackgroundImage.rectTransform, assignedAnswer.isCorrect ? backgroundCorrectColor : backgroundIncorrectColor, lerpDuration / 2);
            });
        }
    }

    public void InitializeEntry(FertilizationQuizAnswer answer)
    {
        label.text = answer.label;
        assignedAnswer = answer;
    }

    public void SetButtonInteractive(bool interactive)
    {
        isInteractable = interactive;
    }
}
