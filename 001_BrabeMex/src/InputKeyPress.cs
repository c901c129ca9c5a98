/*
 * Handles one key of an in-world keyboard. When a collider tagged KeyboardSelector enters the
 * key's trigger, the key animates, plays a random click from KeyAudioManager and runs the action
 * named by PrimaryInput against the InputField currently selected in the EventSystem. A press lock
 * ignores further triggers for 0.21 seconds. Every key shares the static TextContent buffer, which
 * is refreshed from the field's text when the selection moves and emptied when the keyboard
 * closes. Ordinary keys copy the field's text into the buffer and reset the shift key; they write
 * no character themselves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class InputKeyPress : MonoBehaviour
{
    public string PrimaryInput, SecondaryInput;
    /// <summary>
    /// Because this is static, every key reads and writes the same buffer. It belongs to no
    /// particular field, so it has to be reloaded from a field's text whenever the selection
    /// changes.
    /// </summary>
    private static string TextContent = "";

    private KeyAudioManager audioManager;
    private ShiftManager shiftKey;
    Animator anim;
    bool pressed;
    AudioSource sound;

    void Awake()
    {
        anim = GetComponentInChildren<Animator>();
        sound = GetComponent<AudioSource>();
        // Found by GameObject name, so the scene needs objects named exactly KeyAudioManager and
        // shift key when this Awake runs.
        audioManager = GameObject.Find("KeyAudioManager").GetComponent<KeyAudioManager>();
        shiftKey = GameObject.Find("shift key").GetComponent<ShiftManager>();
    }

    void OnTriggerEnter(Collider other)
    {
        // pressed stays true until AnimTimeout clears it, so a selector that lingers or enters
        // again within 0.21 seconds is ignored.
        if (other.CompareTag("KeyboardSelector") && !pressed)
        {
            anim.SetTrigger("Press");
            sound.PlayOneShot(audioManager.GetClip());
            pressed = true;
            switch (PrimaryInput)
            {
                case "delete":
                    DeleteCharacter();

                    break;
                case "clear":
                    ClearInput();
                    break;
                case "close":
                    StartCoroutine(CloseKeyboard());
                    break;
                case "enter":
                    StartCoroutine(EnterKeyboard());
                    break;
                case ".com":
                    EnterCustomInput(".com");
                    break;
                case "prev":
                    HandleUINav(true);
                    break;
                case "next":
                    HandleUINav(false);
                    break;
                // An event key only animates and plays its click here.
                case "event":
                    break;
                // Any other PrimaryInput, including letter keys, falls through to EnterInput.
                default:
                    EnterInput();
                    break;
            }
            StartCoroutine(AnimTimeout());
        }
    }

    IEnumerator AnimTimeout()
    {
        yield return new WaitForSeconds(.21f);
        pressed = false;
    }

    void HandleUINav(bool prev)
    {
        // Get a ref to the field
        GameObject g = EventSystem.current?.currentSelectedGameObject;
        InputField i;
        if (g?.GetComponent<InputField>() != null)
        {
            i = g.GetComponent<InputField>();
            if (prev)
            {
                // With no neighbour the selection becomes null, and with a neighbour that is no input
                // field the buffer is emptied, as when the keyboard closes.
                EventSystem.current.SetSelectedGameObject(i.navigation.selectOnUp?.gameObject);
                g = EventSystem.current.currentSelectedGameObject;
                i = g?.GetComponent<InputField>();
                TextContent = i != null ? i.text : "";
            }
            else
            {
                // Moves down the field's navigation chain, with the same null and non-field
                // outcomes as the prev branch.
                EventSystem.current.SetSelectedGameObject(i.navigation.selectOnDown?.gameObject);
                g = EventSystem.current.currentSelectedGameObject;
                i = g?.GetComponent<InputField>();
                TextContent = i != null ? i.text : "";
            }
        }
    }

    void EnterInput()
    {
        GameObject g = EventSystem.current.currentSelectedGameObject;
        print("Current Selection: " + g?.name);
        if (g?.GetComponent<InputField>() != null)
        {
            // Copies the field's current text into the shared buffer, so the buffer matches what
            // the field shows.
            TextContent = g.GetComponent<InputField>().text;
            shiftKey.ResetShiftKey();
        }
    }
    void DeleteCharacter()
    {
        GameObject g = EventSystem.current.currentSelectedGameObject;
        InputField i = g?.GetComponent<InputField>();

        // Deletes from the field's own text, so a buffer left from another field is not written into it.
        if (g?.GetComponent<InputField>() != null && i.text.Length > 0)
        {
            // Example: the text "abc" gives last = 2 and becomes "ab"; an empty text is skipped by
            // the length check above.
            int last = i.text.Length - 1;
            TextContent = i.text.Substring(0, last);
            i.text = TextContent;
            // The description label is updated only while the text is under 40 characters, so a
            // delete from a longer text leaves the label unchanged.
            if (TextContent.Length < 40)
            {
                GameObject.Find("field description").GetComponent<VXRUIText>().value = "Text: " + TextContent;
            }
        }
    }
    void ClearInput()
    {
        GameObject g = EventSystem.current.currentSelectedGameObject;
        if (g?.GetComponent<InputField>() != null)
        {
            TextContent = "";
            g.GetComponent<InputField>().text = "";
        }
    }
    IEnumerator CloseKeyboard()
    {
        // Waits 0.22 seconds, then empties the buffer and sets the selection to null, which
        // InputEvents detects as a deselection.
        yield return new WaitForSeconds(.22f);
        TextContent = "";
        EventSystem.current.SetSelectedGameObject(null);
    }

    void EnterCustomInput(string input)
    {
        GameObject g = EventSystem.current.currentSelectedGameObject;
        if (g?.GetComponent<InputField>() != null)
        {
            // Appends to the buffer and to the field, then moves the caret to the end; for
            // example, "name" becomes "name.com".
            TextContent += input;
            InputField i = g.GetComponent<InputField>();
            i.text += input;
            i.caretPosition = i.text.Length;
        }
    }
    IEnumerator EnterKeyboard()
    {
        InputField i;
        GameObject g = EventSystem.current?.currentSelectedGameObject;
        if (g?.GetComponent<InputField>() != null)
        {
            i = g.GetComponent<InputField>();
            // Behaviour depends on the placeholder's displayed text. Email moves to the field
            // below, as the next key does. Password waits 0.22 seconds and then clears the
            // selection, leaving the buffer as it is. Any other placeholder does nothing.
            if (i.placeholder.GetComponent<Text>().text == "Email")
            {
                EventSystem.current.SetSelectedGameObject(i.navigation.selectOnDown?.gameObject);
                g = EventSystem.current.currentSelectedGameObject;
                i = g?.GetComponent<InputField>();
                TextContent = i != null ? i.text : "";
            }
            else if (i.placeholder.GetComponent<Text>().text == "Password")
            {
                yield return new WaitForSeconds(.22f);
                EventSystem.current.SetSelectedGameObject(null);
            }
        }
    }
}
