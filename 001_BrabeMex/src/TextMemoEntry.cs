/*
 * A memo row: its delete button notifies any OnTextMemoDelete subscriber with this entry and then
 * clears the input field's text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TextMemoEntry : MonoBehaviour
{
    public delegate void TextMemoDeleteDelegate(TextMemoEntry entry);
    public TextMemoDeleteDelegate OnTextMemoDelete;
    [SerializeField] NewVXRLInputField inputField;
    public Button deleteButton;

    private void Start()
    {
        deleteButton.onClick.AddListener(DeleteEntry);
    }

    void DeleteEntry()
    {
        // Subscribers run before the text is cleared, so they still see the entry's text.
        OnTextMemoDelete?.Invoke(this);
        ResetEntry();
    }

    private void ResetEntry()
    {
        inputField.ClearText();
    }
}
