/*
 * Implements a text input on a UI Image that keeps its text in a TextMeshPro label. Every change
 * passes through UpdateLabel, which applies a length limit and content-type rules, and masks
 * passwords with asterisks while storing the real value separately. Typed characters come from
 * Input.inputString on each selected-update event. When XR_Detector reports no VR session,
 * selecting the field opens a TouchScreenKeyboard, and Update copies its finished text back in.
 * Each accepted change refreshes the placeholder, raises onValueChanged unless suppressed, and
 * moves the caret a frame later.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class SELSABEXInputField : MonoBehaviour, ISelectHandler, IDeselectHandler, IUpdateSelectedHandler
{
    public InputFieldContentType contentType = InputFieldContentType.Standard;

    /// <summary>
    /// Zero means no limit; any positive value makes UpdateLabel reject, not truncate, input longer
    /// than it.
    /// </summary>
    [SerializeField][Min(0)] private int charLimit;

    [SerializeField] private TextMeshProUGUI textField;

    [SerializeField] private Graphic placeHolder;

    [SerializeField] private bool startSelected = true;

    public Caret caret;
    
    [HideInInspector] public Image image;

    [HideInInspector] public Button button;

    [HideInInspector] public bool initialized;

    /// <summary>
    /// Holds the unmasked password, written only in Password mode; GetText returns it instead of
    /// the label's asterisks.
    /// </summary>
    private string passwordText;

    /// <summary>
    /// Reused caret position: Start seeds y and z from the caret, and UpdateCaretPosition changes
    /// only x.
    /// </summary>
    private Vector3 newCaretPosition;

    /// <summary>
    /// Set when the label changes while the object is inactive, so Update runs the postponed caret
    /// move once it is active again.
    /// </summary>
    private bool shouldUpdateCaret;

    private bool isFocused;

    public UnityEvent<string> onValueChanged;

    /// <summary>
    /// Reads go through GetText and writes through UpdateLabel, so every assignment is validated
    /// and notifies listeners.
    /// </summary>
    public string text { get { return GetText(); } set { UpdateLabel(value); } }
    
    /// <summary>
    /// Set by OnSelect and cleared by AndroidKeyboardOutput after its text has been copied in.
    /// </summary>
    private TouchScreenKeyboard AndroidKeyboard;

    private string TempText;

    public void Start()
    {
        this.initialized = true;
        this.button = this.GetComponent<Button>();
        this.image = this.GetComponent<Image>();

        if (this.caret)

            newCaretPosition = new Vector3(0f, this.caret.transform.localPosition.y, this.caret.transform.localPosition.z);

        // Invokes the sibling Button's onClick handlers, so a startSelected field acts as if
        // clicked on start and again on each enable.
        if (this.startSelected && this.button)

            this.button.onClick.Invoke();

        // Runs the label's initial text through the same filtering, which also sets the
        // placeholder and masks a password.
        UpdateLabel(this.textField.text);
    }

    private void OnEnable()
    {
        if (this.startSelected && this.button)

            this.button.onClick.Invoke();
    }

    IEnumerator UpdateCaretPosition()
    {
        if (!this.caret)
        
            yield break;

        // Waits one frame so TextMeshPro has rebuilt textInfo for the new text before character
        // bounds are read.
        yield return null;

        if (this.textField.text.Length > 0)
        {
            // Puts the caret at the right edge of the last character; for "abc" it reads
            // characterInfo[2].topRight.x.
            newCaretPosition.x = this.textField.textInfo.characterInfo[this.textField.text.Length-1].topRight.x;

            this.caret.gameObject.transform.localPosition = newCaretPosition;
        }

        else this.caret.gameObject.transform.localPosition = this.caret.startLocalPosition;
    }

    private string GetText()
    {
        if (this.contentType == InputFieldContentType.Password) return passwordText;

        return this.textField.text;
    }

    public void ClearText()
    {
        UpdateLabel("");
    }

    public void NotifyText() => UpdateLabel(this.text);
    /// <summary>
    /// Rejected input returns early and leaves the label, password and listeners untouched. Input
    /// is rejected when it is over the limit, holds whitespace in Password or Email mode, or is not
    /// an integer in Integer mode.
    /// </summary>
    public void UpdateLabel(string incomingText, bool notify=true)
    {
        if (incomingText == null) incomingText = string.Empty;

        if (this.charLimit > 0 && incomingText.Length > this.charLimit) return;

        string finalText = incomingText;
        switch (this.contentType)
        {
            case InputFieldContentType.Password:
                if (ContainsWhiteSpace(incomingText)) return;

                passwordText = incomingText;

                finalText = new string('*', passwordText.Length);

                break;

            case InputFieldContentType.Email:
                if (ContainsWhiteSpace(incomingText)) return;

                break;

            case InputFieldContentType.Integer:
                // Empty text is allowed so an Integer field can be cleared; "12a" fails
                // int.TryParse and is dropped, while "-5" passes.
                if (!string.IsNullOrEmpty(incomingText) && !int.TryParse(incomingText, out _)) return;

                break;
        }

        if (this.textField.text != finalText) this.textField.text = finalText;

        if (this.placeHolder)
        {
            bool shouldBeActive = string.IsNullOrEmpty(finalText);
            if (this.placeHolder.gameObject.activeSelf != shouldBeActive)
                this.placeHolder.gameObject.SetActive(shouldBeActive);
        }

        // Listeners receive this.text, so Password fields report the real password rather than the
        // asterisks.
        if (notify) this.onValueChanged?.Invoke(this.text);

        // StartCoroutine needs an active object, so inactive fields leave the caret update to
        // Update through shouldUpdateCaret.
        if (this.gameObject.activeInHierarchy) StartCoroutine(UpdateCaretPosition());

        else this.shouldUpdateCaret = true;
    }

    static bool ContainsWhiteSpace(string value)
    {
        for (int i = 0; i < value.Length; i++)

            if (char.IsWhiteSpace(value, i)) return true;

        return false;
    }

    private void Update()
    {
        // Polls the touch keyboard each frame; once its status is Done, a coroutine copies its
        // text in at the end of the frame.
        if (AndroidKeyboard != null && !XR_Detector.IsVRSessionActive() && AndroidKeyboard.status == TouchScreenKeyboard.Status.Done)

            StartCoroutine(AndroidKeyboardOutput());

        if (!this.shouldUpdateCaret || !this.gameObject.activeInHierarchy) return;

        this.shouldUpdateCaret = false;
        StartCoroutine(UpdateCaretPosition());
    }

    public void ShowPassword()
    {
        if (passwordText.Length > 0) this.textField.text = passwordText;

        if (this.gameObject.activeInHierarchy) StartCoroutine(UpdateCaretPosition());
    }

    public void HidePassword()
    {
        if (passwordText.Length > 0)
        {
            string starString = "";

            for (int i = 0; i < passwordText.Length; i++)

                starString += "*";

                this.textField.text = starString;
        }

        if (this.gameObject.activeInHierarchy) StartCoroutine(UpdateCaretPosition());
    }

    public void Backspace()
    {
        if (text.Length > 0)
        {
            // Goes through the text property, so in Password mode it trims passwordText, masks
            // again and notifies listeners.
            text = text.Remove(text.Length - 1);

            Debug.Log("BACKSPACE");
        }
    }
    
    public void SetTextWithoutNotify(string text) => UpdateLabel(text, false);

    public void OnSelect(BaseEventData eventData)
    {
        this.isFocused = true;
        if (!XR_Detector.IsVRSessionActive())
        {
            bool isPassword = this.contentType == InputFieldContentType.Password;
            // Turns autocorrection off and secure input on for Password fields, and seeds the
            // keyboard with the current unmasked text.
            AndroidKeyboard = TouchScreenKeyboard.Open(text, TouchScreenKeyboardType.Default, !isPassword, false, isPassword);

            if (AndroidKeyboard.active)

                Debug.Log("KEYBOARD OPEN");
        }
    }

    public void OnDeselect(BaseEventData eventData)
    {
        this.isFocused = false;
    }

    IEnumerator AndroidKeyboardOutput()
    {
        yield return new WaitForEndOfFrame();
        // Assigns through the text property, so the keyboard's result is validated like typed
        // input and may be rejected.
        text = AndroidKeyboard.text;
        Debug.Log("KEYBOARD TEXT NOW READS: " + textField.text);

        AndroidKeyboard = null;
    }
    public void OnUpdateSelected(BaseEventData eventData)
    {
        HandleKeyboardInput();
    }

    private void HandleKeyboardInput()
    {
        if (!this.isFocused || (AndroidKeyboard != null && AndroidKeyboard.active)) return;

        string tempInput = Input.inputString;

        if (!string.IsNullOrEmpty(tempInput))
        {
            foreach (char c in tempInput)
            {
                // Character code 8 is backspace and removes one character. Any other character is
                // appended through the text property, so one that fails validation, such as a
                // space in an Email field, is dropped.
                if (c == 8) Backspace();

                else
                {
                    text += c.ToString();
                    Debug.Log("TEXT ADDED TO: " + text);
                }
            }
        }
    }


}
