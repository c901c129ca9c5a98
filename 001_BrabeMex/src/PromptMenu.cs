/*
 * Steps through a list of prompts, shown as raw text or looked up through translation keys at the
 * same index. CheckValue advances only when the given index holds the current prompt string. Each
 * advance plays a sound and increments promptNum.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using SELSABEXTranslationHandler = VXRLTranslationHandler;

public class PromptMenu : MonoBehaviour
{
    [SerializeField] private TMP_Text promptText;

    [SerializeField] private List<string> prompts;

    /// <summary>
    /// Must run parallel to prompts and be at least as long, since both lists are read at the same
    /// index.
    /// </summary>
    [SerializeField] private List<string> translationKeys;

    [SerializeField] private bool useTranslation = false;

    [SerializeField] AudioSource audioSource;

    public UnityEvent complete;

    private string prompt;
    private string currentTranslationKey;

    public int promptNum;

    void Start()
    {
        prompt = prompts[0];
        currentTranslationKey = translationKeys[0];
        promptNum = 0;

        if (useTranslation)
        {
            SELSABEXTranslationHandler.Translate(promptText, currentTranslationKey);
        }
        else
        {
            promptText.text = prompt;
        }
    }

    public void CheckValue(int val)
    {
        // Matching is by string. For example, with prompts[2] shown, CheckValue(2) advances to
        // prompts[3] and promptNum becomes 3, while CheckValue(3) does nothing.
        if(prompts[val] == prompt)
        {
            NextPrompt();
            // complete fires on a matching value of 5 even when NextPrompt found no further
            // prompt.
            if(val == 5)
            {
                complete?.Invoke();
            }
        }
    }

    void NextPrompt()
    {
        // IndexOf returns the first equal string, so duplicate prompts resolve to their earliest
        // position. At the last prompt, nothing changes and no sound plays.
        if(prompts.IndexOf(prompt) + 1 < prompts.Count)
        {
            audioSource.Play();
            int index = prompts.IndexOf(prompt) + 1;

            prompt = prompts[index];
            currentTranslationKey = translationKeys[index];
            promptNum = promptNum + 1;

            if (useTranslation)
            {
                SELSABEXTranslationHandler.Translate(promptText, currentTranslationKey);
            }
            else 
            {
                promptText.text = prompt;
            }
        }
    }

    public int ReturnPromptValue()
    {
        return promptNum;
    }
}
