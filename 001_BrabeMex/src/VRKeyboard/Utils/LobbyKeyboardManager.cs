/*
 * A world-space keyboard that types key clicks into whichever input field was last connected, with
 * an optional length limit and a click sound from a parent AudioSource. Awake gathers every Key
 * under keys, inactive ones included, and Start subscribes GenerateInput to each, so the list must
 * exist before Start runs. Held backspace is driven by a timer that Update advances and
 * BackspaceLetGo disarms. ConnectToInputBox switches the target field and, with visuals on,
 * highlights it and moves the shown caret to it.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;
using VXRLInputField = SELSABEXInputField;

namespace VRKeyboard.Utils
{
    public class LobbyKeyboardManager : MonoBehaviour
    {
        [Header("User defined")]
        [Tooltip("If the character is uppercase at the initialization")]
        public bool isUppercase;
        public int maxInputLength;

        [Header("Essentials")]
        public Transform keys;

        public UnityEvent onEnterButton;

        [SerializeField] private GameObject capsIndicator;

        [Header("Visual")]
        public bool useVisuals;

        [ShowIf("useVisuals")] [SerializeField]
        private Color mainColor;

        [ShowIf("useVisuals")] [SerializeField]
        private Color selectedColor;

        [ShowIf("useVisuals")] [SerializeField]
        private VXRLInputField[] toVisualize;
        private VXRLInputField lobbyInputField;
        private Key[] keyList;
        private bool capslockFlag;
        private bool started;
        private AudioSource keyClick;
        private float backspaceTimer;
        public bool shouldCloseOnEnter = true;
        /// <summary>
        /// Treats the caret as always at the end of the text; -1 means no field is connected.
        /// </summary>
        public int GetCaretIndex => lobbyInputField ? lobbyInputField.text.Length : -1;

        // Intialize KeyList
        void Awake()
        {
            keyList = keys.GetComponentsInChildren<Key>(true);
        }

        // Initialize the Keyboard
        void Start()
        {
            foreach (var item in keyList)
            {
                item.OnKeyClicked += GenerateInput;
            }

            // CapsLock applies the flag and then flips it, so the flag always holds the state the
            // next toggle will apply; with isUppercase true the keys start uppercase and the flag
            // becomes false. started is still false here, so no click plays at startup.
            capslockFlag = isUppercase;
            CapsLock();
            started = true;
        }

        public void Backspace()
        {
            Backspace(false);
        }

        void Backspace(bool inter)
        {
            if (!lobbyInputField) return;
            if(!inter)PlaySound();
            if (lobbyInputField.text.Length > 0)
            {
                lobbyInputField.Backspace();
                // A manual press restarts the timer at 0, so the first repeat waits until it
                // passes 0.5 s; each repeat restarts at 0.4, giving further repeats about every
                // 0.1 s. Repeats play no sound.
                backspaceTimer = inter ? 0.4f : 0;
            }
        }

        public void BackspaceLetGo()
        {
            backspaceTimer = -1;
        }

        public void EnterKey()
        {
            PlaySound();
            // onEnterButton runs before Close clears the field, so listeners see the typed text.
            onEnterButton?.Invoke();
            if (shouldCloseOnEnter) Close();
        }

        public void Open()
        {
            Debug.Log("Opening Keyboard UI");
            gameObject.SetActive(true);
        }

        public void Close()
        {
            Debug.Log("Closing Keyboard UI");
            // The field's text is emptied before the keyboard is hidden.
            Clear();
            gameObject.SetActive(false);
        }

        public void Clear()
        {
            if (!lobbyInputField) return;
            lobbyInputField.text = "";
        }


        public void OtherButton()
        {
            PlaySound();
        }

        public void CapsLock()
        {
            if (started)
                PlaySound();

            // Only Alphabet keys change case.
            foreach (var k in keyList) {
                if (k is Alphabet) {
                    k.CapsLock(capslockFlag);
                }
            }

            capslockFlag = !capslockFlag;
        }

        public void Shift()
        {
            PlaySound();

            // Every Shift key in the list gets ShiftKey called, not just the one pressed.
            foreach (Key key in keyList)
                if (key is Shift)
                    (key as Shift).ShiftKey();
        }

        void PlaySound()
        {
            if (!keyClick) keyClick = GetComponentInParent<AudioSource>();
            if (keyClick)
            {
                keyClick.Play();
            }
        }

        public void GenerateInput(string s, bool clickedWithButton)
        {
            if (clickedWithButton) return;

            // Typing any key stops a held backspace from repeating.
            BackspaceLetGo();

            if (!lobbyInputField) return;
            // A limit of zero or less means no limit; with a limit of 8 and 8 characters typed,
            // the key is dropped silently.
            if (maxInputLength > 0 && lobbyInputField.text.Length >= maxInputLength)
            {
                return;
            }

            PlaySound();
            lobbyInputField.text += s;
        }

        public void HandleCapsLockIndicator()
        {
            // Toggles from the indicator's own visibility, not from capslockFlag.
            if (capsIndicator != null)
            {
                if (capsIndicator.activeInHierarchy)
                {
                    capsIndicator.SetActive(false);
                }
                else
                {
                    capsIndicator.SetActive(true);
                }
            }
        }

        public void ConnectToInputBox(VXRLInputField field)
        {
            BackspaceLetGo();
            lobbyInputField = field;
            
            if (useVisuals) {
                // Every listed field is started if needed, reset to mainColor and has its caret
                // hidden before the connected one is marked.
                foreach (var x in toVisualize)
                {
                    if (!x.initialized)
                        x.Start();

                    x.image.color = mainColor;

                    if (x.caret)
                        x.caret.SetShown(false);
                }

                lobbyInputField.image.color = selectedColor;

                if (lobbyInputField.caret)
                    lobbyInputField.caret.SetShown(true);
            }
        }


        void Update()
        {
            // A negative timer means backspace is not held, and it stays negative until a manual
            // Backspace resets it.
            if (backspaceTimer >= 0)
            {
                backspaceTimer += Time.deltaTime;
            }

            if (backspaceTimer > 0.5f)
            {
                Backspace(true);
            }
        }


        public void ShowPassword(VXRLInputField toShowOrHide)
        {
            // Null fields and fields that are not password fields are ignored.
            if (!toShowOrHide || toShowOrHide.contentType != InputFieldContentType.Password) return;
            toShowOrHide.ShowPassword();
        }

        public void HidePassword(VXRLInputField toShowOrHide)
        {
            if (!toShowOrHide || toShowOrHide.contentType != InputFieldContentType.Password) return;
            toShowOrHide.HidePassword();
        }
    }
}
