/*
 * Toggles single TextMeshPro font style flags and sets the text colour on the TextMeshProUGUI
 * attached to this object.
 */
using UnityEngine;
using TMPro;

public class SetTextStyle : MonoBehaviour
{
    private TextMeshProUGUI tmp;

    private void Awake()
    {
        tmp = GetComponent<TextMeshProUGUI>();
    }

    public void SetBold()
    {
        // OR-ing in a flag keeps the other styles, so Italic text that gets Bold becomes Bold and
        // Italic.
        tmp.fontStyle |= FontStyles.Bold;
    }
    
    public void SetItalic()
    {
        tmp.fontStyle |= FontStyles.Italic;
    }

    public void SetStrikethrough()
    {
        tmp.fontStyle |= FontStyles.Strikethrough;
    }
    
    public void UnsetBold()
    {
        // Masking with the complement clears only this flag: Bold and Italic becomes just Italic.
        tmp.fontStyle &= ~FontStyles.Bold;
    }
    
    public void UnsetItalic()
    {
        tmp.fontStyle &= ~FontStyles.Italic;
    }
    
    public void UnsetStrikethrough()
    {
        tmp.fontStyle &= ~FontStyles.Strikethrough;
    }

    public void SetColor(Color color)
    {
        tmp.color = color;
    }
}
