/*
 * Makes a UI button act as a toggle for the multiple-answer grader. Each press swaps its image
 * between the normal and selected sprites, and the component exposes both its selection state and
 * its correct flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleSelection : MonoBehaviour
{
    private bool selected;
    [SerializeField] public bool correctAnswer;
    private Button button;
    public Sprite selectedSprite;
    public Sprite normalSprite;

    // Start is called before the first frame update
    void Start()
    {
        button = GetComponent<Button>();
        normalSprite = button.image.sprite;
        // Start overwrites both public sprite fields from the button, so any inspector values for
        // them are replaced.
        selectedSprite = button.spriteState.selectedSprite;
    }

    public void ToggleButtonSelection()
    {
        if(!selected)
        {
            selected = true;
            button.image.sprite = selectedSprite;
        }
        else
        {
            selected = false;
            button.image.sprite = normalSprite;
        }
    }

    public bool returnButtonSelected()
    {
        return selected;
    }

    public bool returnCorrectAnswer()
    {
        return correctAnswer;
    }
}
