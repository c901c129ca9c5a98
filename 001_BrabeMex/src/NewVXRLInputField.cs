/*
 * Handles a text field that types through a linked VXRLKeyboard and, on desktop, through physical
 * keystrokes. Selecting it connects the field to the keyboard, changes the button colour and
 * starts a blinking caret. On later frames the caret is placed after the last rendered character.
 * EventSystem selection sets the focus flag that lets Input System text input through, and it
 * freezes the local player's movement, teleport and other key controls until deselect, disable or
 * destroy. Every edit, whether from keys, backspace, enter or the Android touch keyboard, ends in
 * a SetText call with a notify flag.
 */
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Linq;
using System;
using UnityEngine.InputSystem; // used for listening to keystrokes

/// <summary>
/// This is a class that you can attach to an input field button
/// </summary>
public partial class NewVXRLInputField : MonoBehaviour, ISelectHandler, IDeselectHandler
{
    //
    // Variables
    // 

    #region Variables
    [Header("References")]
    [SerializeField] private TextMeshProUGUI mainTextField;
    /// <summary>
    /// Optional hint, exposed read-only through PlaceholderHint.
    /// </summary>
    [SerializeField][Label("Placeholder Hint (Optional)")] TextMeshProUGUI placeholderHint;
    /// <summary>
    /// Required: Start disables this component when the field is left empty.
    /// </summary>
    [SerializeField] VXRLKeyboard connectedKeyboard;

    [Header("Input Field Settings")] 
    [SerializeField] bool startSelected;
    /// <summary>
    /// Flags can be combined, and HasRule tests them.
    /// </summary>
    [SerializeField][EnumFlags] InputRules inputRules; // An input limitation type enum flags

    [SerializeField][ShowIf("matchesRegex")]
    string regexPatternToMatch;

    [SerializeField][Min(0)][Tooltip("Use '0' for unlimited characters")] int charLimit; // character limit for the input field

    [Header("Input Field Visuals")] 
    [SerializeField] bool useCaret;
    [SerializeField] bool hideKeyboardOnDeselect;

    [SerializeField]bool useSelectionColors; // Use color change upon selection and deselection
    [SerializeField][ShowIf(nameof(useSelectionColors))]Color mainColor = new Color(0.929f, 0.937f, 0.965f); // Standard color upon deselection
    [SerializeField][ShowIf(nameof(useSelectionColors))]Color selectedColor = new Color(0.847f, 0.733f, 1f); // Standard color upon selection

    [Header("Unity Events")] public UnityEvent<string> onValueChanged; // When this input field's value is changed

    // Input validation types
    public enum InputRules
    {
        None                = 0,
        NoSpacesAllowed     = 1 << 0,
        NoLettersAllowed    = 1 << 1,
        NoIntegersAllowed   = 1 << 2,
        NoSymbolsAllowed    = 1 << 3,
        HideWithAsterisks   = 1 << 4,
        FillWithBlanks      = 1 << 5,
        MustMachRegEx       = 1 << 6,

    }
    /// <summary>
    /// True only when every bit of rule is set. For example, with NoSpacesAllowed|NoSymbolsAllowed
    /// (value 9), HasRule(NoSpacesAllowed) gives 9 &amp; 1 = 1, which is true. Passing None always
    /// gives true.
    /// </summary>
    bool HasRule(InputRules rule) => (inputRules & rule) == rule;
    /// <summary>
    /// Drives the inspector ShowIf on regexPatternToMatch, so the pattern box appears only when
    /// MustMachRegEx is set.
    /// </summary>
    bool matchesRegex => HasRule(InputRules.MustMachRegEx);
    
    // If this keyboard is connected to this input field
    public void SetKeyboard(VXRLKeyboard keyboard)
    {
        connectedKeyboard = keyboard;
    }

    public TextMeshProUGUI PlaceholderHint => placeholderHint;
    /// <summary>
    /// Text as stored and edited, separate from what is rendered. Backspace, word delete, enter and
    /// typed characters all build on this value.
    /// </summary>
    string InternalText = "";

    public string InputFieldText => InternalText;
    string DisplayedText = "";

    Button _button;
    /// <summary>
    /// Caches the Button on first use. It stays null when there is none, so callers check it before
    /// use.
    /// </summary>
    Button inputFieldButton
    {
        get
        {
            if (!_button)
            {
                _button = GetComponent<Button>();
            }
            return _button;
        }
    }

    /// <summary>
    /// Set at the end of Start. OnEnable, which runs before Start on the first enable, returns
    /// early until it is set.
    /// </summary>
    bool _isInitialized;
    bool _isSelected;
    #endregion
    //
    // Unity Methods
    //

    #region This Class' Unity Methods
    void Start()
    {
        if (connectedKeyboard == null)
        {
            Debug.LogError("No keyboard connected to " + this.name);
            enabled = false;
            return;
        }
        
        if (useCaret)
        {
            // Builds the caret as a child Image anchored on the vertical centre line. It is 5
            // units wide and 20 units shorter than its parent, and takes its start x from the text
            // alignment.
            caret = Instantiate(new GameObject(), transform).AddComponent<RectTransform>().gameObject.AddComponent<Image>();
            caret.raycastTarget = false;
            caret.color = mainTextField.color;
            caret.rectTransform.anchorMin = new Vector2(0.5f, 0);
            caret.rectTransform.anchorMax = new Vector2(0.5f, 1f);
            caret.rectTransform.sizeDelta = new Vector2(5, -20);
            caret.transform.localPosition = SetCaretStartPosition();
        }

        _isInitialized = true;
        if (inputFieldButton)
            inputFieldButton.onClick.AddListener(SelectInputField);

        // SelectInputField already calls ShowCaret(true), so the ShowCaret call below is skipped.
        if (startSelected)
        {
            SelectInputField();
            return;
        }

        if (useCaret)
            ShowCaret(_isSelected);
    }
    void OnEnable()
    {
        // Subscribes on every enable, matched by the unsubscribe in OnDisable, so keystrokes are
        // only taken while enabled.
        if (Keyboard.current != null)
        {
            Keyboard.current.onTextInput += HandleKeyboardInput;
        }
        
        if (!_isInitialized)
            return;
            
        if (startSelected)
        {
            SelectInputField();
            return;
        }

        if (useCaret)
            ShowCaret(_isSelected);
    }
    void Update()
    {
        // The Android keyboard poll runs before the useCaret check, so it works even when there is
        // no caret.
        AndroidKeyboardUpdateCall();

        if (!useCaret)
            return;

        HandleCaretPosition();
        HandleCaretVisuals();
    }

    /// <summary>
    /// Uses updateCaretCount as a small state machine: 0 means idle and 1 means requested. The
    /// first pass after a request only raises it to 2, and the next pass reads the text mesh's
    /// character info and places the caret. Waiting a frame gives the text component time to
    /// rebuild its layout.
    /// </summary>
    void HandleCaretPosition()
    {
        if (!useCaret)
            return;

        if (!gameObject.activeInHierarchy)
            return;

        if (updateCaretCount == 0)
            return;

        const int waitFramesBeforeUpdatingCaret = 1;
        if (updateCaretCount == waitFramesBeforeUpdatingCaret)
        {
            updateCaretCount++;
            return;
        }

        try
        { 
            if (mainTextField.text.Length > 0)
            {
                // The stored text and the rendered text can differ in length, so the index is
                // clamped into the rendered range. For "abc" it is 2, and the caret moves to the
                // top-right x of 'c'. Only x changes, and y and z keep their zero default.
                var charToCheck = Mathf.Clamp(InternalText.Length - 1, 0, mainTextField.text.Length - 1);
                var charInfo = mainTextField.textInfo.characterInfo[charToCheck];
                caretPosition.x = charInfo.topRight.x;
                caret.transform.localPosition = caretPosition; 
            }
            else
            {
                // With nothing rendered, the caret goes back to the alignment-based start
                // position.
                caret.transform.localPosition = caretStartPosition;
            }

            ShouldUpdateCaret = false;
        }
        catch { } 
    }

    /// <summary>
    /// Setting true only moves the count from 0 to 1, so repeated requests while one is pending
    /// don't restart the one-frame wait. Setting false resets the count to idle.
    /// </summary>
    bool ShouldUpdateCaret
    {
        set
        {
            if (!value)
                updateCaretCount = 0;
            else
            if (updateCaretCount == 0)
                updateCaretCount ++;
        }
    }

    int updateCaretCount;
    Vector3 caretStartPosition;
    Vector3 caretPosition;
    Image caret;
    bool isShowingCaret;
    float caretUpTime;
    float caretDownTime;

    /// <summary>
    /// Length in seconds of both the visible and the hidden phase of the blink.
    /// </summary>
    readonly float caretStartTime = 0.5f;
    /// <summary>
    /// Resetting both timers to -1 makes the next HandleCaretVisuals pass turn the caret on at once
    /// and start a fresh cycle.
    /// </summary>
    private void ShowCaret(bool show)
    {
        if (!useCaret)
            return;

        isShowingCaret = show;
        caretUpTime = -1;
        caretDownTime = -1;

        if (caret)
            caret.enabled = isShowingCaret;
    }
    /// <summary>
    /// The two timers count down in turn. The caret stays on while caretUpTime is at or above 0,
    /// and goes off until caretDownTime also drops below 0. Then it turns on again and both reset
    /// to 0.5, giving 0.5 s on and 0.5 s off.
    /// </summary>
    void HandleCaretVisuals()
    {
        if (!useCaret)
            return;

        if (!gameObject.activeInHierarchy)
            return;

        if (!isShowingCaret)
            return;

        caretUpTime -= Time.deltaTime;
        if (caretUpTime >= 0)
            return;

        caret.enabled = false;

        caretDownTime -= Time.deltaTime;
        if (caretDownTime >= 0)
            return;

        caret.enabled = true;

        caretUpTime = caretStartTime;
        caretDownTime = caretStartTime;
    }

    /// <summary>
    /// Only the exact Center and Right alignments match. Every other option, including top or
    /// bottom variants, falls back to the left edge. Positions are in the text rect's local space,
    /// for example xMin = -100 for a 200-wide rect with a centred pivot. The result is also stored
    /// in caretStartPosition for later resets.
    /// </summary>
    Vector3 SetCaretStartPosition()
    {
        var rect = mainTextField.rectTransform;
        switch (mainTextField.alignment)
        {
            case TextAlignmentOptions.Center:
                caretStartPosition = new Vector3(0, 0, 0);
                break;

            case TextAlignmentOptions.Right:
                caretStartPosition = new Vector3(rect.rect.xMax, 0, 0);
                break;

            default:
                caretStartPosition = new Vector3(rect.rect.xMin, 0, 0);
                break;
        }
        return caretStartPosition;
    }
    

    #endregion
    // 
    // Text Manipulation Methods
    //

    #region Input Field Methods
    public void RevealAsterisks(bool reveal)
    {
        // Stores the flag, then passes the current stored text back through SetText so the change
        // is applied.
        _revealAsterisks = reveal;
        NotifyText();
    }
    public void ClearText()
    {
       this.SetText("", true);
    }
    public void NotifyText()
    {
        this.SetText(InternalText, true);
    }
    /// <summary>
    /// Same as the other setters but with notify false, so it is used for updates that should not
    /// be reported as a change.
    /// </summary>
    public void SetTextWithoutNotify(string incomingText)
    {
        this.SetText(incomingText, false);
    }
    #endregion
    // 
    // States of Input Field
    //

    #region This Class' Interactivity Methods
    
    void OnDisable()
    {
        // Releases the desktop freeze before the keyboard check, so the player is unfrozen even
        // when no keyboard is linked.
        if (Keyboard.current != null)
        {
            Keyboard.current.onTextInput -= HandleKeyboardInput;
        }
        
        ReleaseDesktopKeyboardFreeze();

        if (!connectedKeyboard)
        {
            return;
        }

        // Disconnects the keyboard on disable only when this field is the selected one.
        if (_isSelected)
            connectedKeyboard.ConnectInputFieldToKeyboard(null);
    }
    void OnDestroy()
    {
        // Safe to follow OnDisable, because the release returns at once when the field is no
        // longer focused.
        ReleaseDesktopKeyboardFreeze();
    }

    // On Select/Deselect from button (called from button event)
    public void SetSelected(bool selected)
    {
        if (selected) SelectInputField();
        else DeselectInputField();
    }

    // This input field and the connected keyboard
    public void SelectInputField()
    {
        // Without a keyboard nothing changes, not even the selected flag or the colour.
        if (!connectedKeyboard)
        {
            return;
        }

        // Connecting may call DeselectInputField on the previously connected field, which can be
        // this one. That is why _isSelected is set only afterwards.
        connectedKeyboard.ConnectInputFieldToKeyboard(this);
        _isSelected = true;

        // Colors
        if (useSelectionColors)
        {
            if (inputFieldButton)
                inputFieldButton.image.color = selectedColor;
        }


        ShowCaret(true);
    }
    public void DeselectInputField()
    {
        // Colors
        if (useSelectionColors)
        {
            if (inputFieldButton)
                inputFieldButton.image.color = mainColor;

        }
        // Unless hideKeyboardOnDeselect is set, the keyboard stays linked to this field, and its
        // keys still type here after deselection.
        _isSelected = false;
        ShowCaret(false);

        if (hideKeyboardOnDeselect)
        {
            if (!connectedKeyboard)
            {
                return;
            }

            connectedKeyboard.ConnectInputFieldToKeyboard(null);
        }
    }

    #endregion
    // 
    // Interactivity Methods
    // 

    #region Click-Based Methods
    public void Backspace()
    {
        // An empty field is left alone.
        if (InternalText.Length <= 0) return;
        string newtext = InternalText;

        // SHAVE OFF THE LAST LETTER
        newtext = newtext.Substring(0, newtext.Length - 1);

        this.SetText(newtext, true);
    }

    /// <summary>
    /// Deletes the last word and any unwritten words between the end of last word and the end of the string
    /// </summary>
    public void FullWordBackspace()
    {
        if (InternalText.Length <= 0) return;

        // Trace for "hello world  " (two trailing spaces): index starts at 13, the whitespace loop
        // stops at 11, the word loop stops at 6, and "hello " is kept, with the space before the
        // removed word still there.
        int index = InternalText.Length;

        // LET GO OF UNWRITTEN TEXT
        while (index > 0 && char.IsWhiteSpace(InternalText[index - 1]))
        {
            index--;
        }// JUMP OUT WHEN WE LET GO OF ALL UNWRITTEN TEXT

        // DELETE TEXT UNTIL NEXT SPACE
        while (index > 0 && !char.IsWhiteSpace(InternalText[index - 1]))
        {
            index--;
        }// JUMP OUT WHEN WE IS A SPACE

        // UPDATE THE TEXT
        this.SetText(InternalText.Substring(0, index), true);
    }

    /// <summary>
    /// On-screen Enter appends a real newline, while a physical Enter is turned into a space in
    /// HandleKeyboardInput.
    /// </summary>
    public void EnterKey()
    {
        this.SetText(InternalText + "\n", true);
    }
    #endregion

    /// <summary>
    /// Polls only while a touch keyboard exists and no VR session is running.
    /// </summary>
    void AndroidKeyboardUpdateCall()
    {
        // IF WE HAVE NO KEYBOARD, IGNORE
        if (AndroidKeyboard == null || XR_Detector.IsVRSessionActive())
            return;

        // WHEN WE HAVE DONE EDITING OUR TEXT
        if (AndroidKeyboard.status == TouchScreenKeyboard.Status.Done)
        {
            // The text is applied at the end of the frame, and the reference is cleared there,
            // which stops this poll from firing again.
            StartCoroutine(AndroidKeyboardOutput());
            return;
        }
    }

    /// <summary>
    /// Desktop-only focus. In VR the flag stays false, so physical keystrokes are ignored. Focus
    /// also freezes movement, teleport and other key controls under the DesktopKeyboard reason,
    /// with each call checking that the player manager exists.
    /// </summary>
    public void OnSelect(BaseEventData eventData)
    {
        if (XR_Detector.IsVRSessionActive())
            return;
        
        isFocused = true;

        if (LocalPlayerManager.GetInstance)
            LocalPlayerManager.GetInstance.SetFreezeState(LocalPlayerManager.FreezeReason.DesktopKeyboard, true);
        
        if (LocalPlayerManager.GetInstance)
            LocalPlayerManager.GetInstance.DisableOtherKeyControls();
        
        if (LocalPlayerManager.GetInstance)
            LocalPlayerManager.GetInstance.SetTeleFreezeState(LocalPlayerManager.FreezeReason.DesktopKeyboard, true);
    }

    /// <summary>
    /// Undoes all three freezes and clears focus, whether or not the field was focused before.
    /// </summary>
    public void OnDeselect(BaseEventData eventData)
    {
        isFocused = false;

        if (LocalPlayerManager.GetInstance)
            LocalPlayerManager.GetInstance.SetFreezeState(LocalPlayerManager.FreezeReason.DesktopKeyboard, false);

        if (LocalPlayerManager.GetInstance)
            LocalPlayerManager.GetInstance.EnableOtherKeyControls();
     
        if (LocalPlayerManager.GetInstance)
            LocalPlayerManager.GetInstance.SetTeleFreezeState(LocalPlayerManager.FreezeReason.DesktopKeyboard, false);
    }

    /// <summary>
    /// Same undo as OnDeselect, but only when focused, so disabling or destroying an unfocused
    /// field leaves the player manager alone.
    /// </summary>
    void ReleaseDesktopKeyboardFreeze()
    {
        if (!isFocused)
        {
            return;
        }
        
        isFocused = false;

        if (LocalPlayerManager.GetInstance)
            LocalPlayerManager.GetInstance.SetFreezeState(LocalPlayerManager.FreezeReason.DesktopKeyboard, false);

        if (LocalPlayerManager.GetInstance)
            LocalPlayerManager.GetInstance.EnableOtherKeyControls();
     
        if (LocalPlayerManager.GetInstance)
            LocalPlayerManager.GetInstance.SetTeleFreezeState(LocalPlayerManager.FreezeReason.DesktopKeyboard, false);
    }

    bool _revealAsterisks;
    bool isFocused;

    #region Android Keyboard Methods

    TouchScreenKeyboard AndroidKeyboard;
    System.Collections.IEnumerator AndroidKeyboardOutput()
    {
        yield return new WaitForEndOfFrame();
        this.SetText(AndroidKeyboard.text,true);
        AndroidKeyboard = null;
    }



    static bool IsCtrlPressed()
    {
        var keyboard = Keyboard.current;
        // Any of the three Ctrl controls counts.
        return (keyboard != null && (keyboard.ctrlKey.isPressed || keyboard.leftCtrlKey.isPressed || keyboard.rightCtrlKey.isPressed));
    }

    static bool IsBackspacePressedThisFrame()
    {
        var keyboard = Keyboard.current;
        return (keyboard != null && keyboard.backspaceKey.wasPressedThisFrame);
    }

    void HandleKeyboardInput(char c)
    {
        // Keystrokes are taken only while focused by the EventSystem and while no Android touch
        // keyboard is open.
        if (!isFocused || (AndroidKeyboard != null && AndroidKeyboard.active))
        {
            return;
        }

        // Backspace (8) and DEL (127) delete one character, or a whole word when Ctrl is held.
        if (c == '\b' || c == 127)
        {
            bool index = IsCtrlPressed();
            if (index)
            {
                FullWordBackspace();
                return;
            }

            Backspace();
            return;
        }

        // Any other control character except newline and carriage return is dropped. The one
        // exception is when Ctrl is held and Backspace went down this frame, which deletes a word.
        if (char.IsControl(c) && c != '\n' && c != '\r')
        {
            if (IsCtrlPressed() && IsBackspacePressedThisFrame())
            {
                FullWordBackspace();
            }
            return;
        }

        // Physical Enter is typed as a space, so desktop typing never inserts a line break.
        if (c == '\n' || c == '\r')
        {
            c = ' ';
        }

        this.SetText(InternalText + c, true);
    }
    #endregion
}
