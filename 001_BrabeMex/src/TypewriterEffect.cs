/*
 * Reveals a string one character at a time on this object's TextMeshPro component. WriteText
 * stores the text and starts a coroutine. The coroutine waits two seconds, plays the sound, shows
 * ever longer prefixes at typingSpeed intervals and then stops the sound.
 */
using UnityEngine;
using TMPro;
using System.Collections;

public class TypewriterEffect : MonoBehaviour
{
    [SerializeField] private float typingSpeed = 0.05f; // Adjust this to change text speed
    TextMeshProUGUI tmp;
    private string currentText = "";
    [SerializeField] AudioSource writingSound = null;
    [SerializeField] public string fullText;

    private void Start()
    {
        tmp = GetComponent<TextMeshProUGUI>();
        tmp.text = ""; // Clear text initially
    }

    public void WriteText(string text)
    {
        fullText = text;
        StartCoroutine(WriteText());
    }

    public void ClearText()
    {
        tmp.text = "";
    }

    private IEnumerator WriteText()
    {
        yield return new WaitForSeconds(2f);
        writingSound.Play();
        // The bound is inclusive so the last prefix is the whole string; a 3-character text passes
        // through 4 states, starting empty.
        for (int i = 0; i <= fullText.Length; i++)
        {
            currentText = fullText.Substring(0, i);
            tmp.text = currentText;
            yield return new WaitForSeconds(typingSpeed);
        }
        writingSound.Stop();
    }
}
