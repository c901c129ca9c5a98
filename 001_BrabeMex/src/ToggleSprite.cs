/*
 * Image button that flips between two sprites each time it is clicked and fires the event for the
 * state it enters. It starts in state A, so the first click shows spriteB.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ToggleSprite : MonoBehaviour
{
    [Header("Toggle Sprites")]
    [SerializeField] private Sprite spriteA;
    [SerializeField] private Sprite spriteB;
    [Header("Events")]
    public UnityEvent onEnterStateA;
    public UnityEvent onEnterStateB;

    private Image image;
    private bool showingA = true;

    private void Awake()
    {
        // Needs an Image and a Button on the same object.
        image = GetComponent<Image>();
        GetComponent<Button>().onClick.AddListener(Toggle);
    }

    private void Toggle()
    {
        showingA = !showingA;
        image.sprite = showingA ? spriteA : spriteB;

        if (showingA)
        {
            onEnterStateA?.Invoke();
        }
        else
        {
            onEnterStateB?.Invoke();
        }
    }
}
