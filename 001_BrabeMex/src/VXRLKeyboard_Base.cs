/*
 * Builds a VR keyboard at runtime from sections set up in the inspector, and supplies the shared
 * input behaviour that subclasses extend. Start launches Generate, which clones the template
 * section once per section and fills each row with key clones according to key type. It sizes
 * everything from fixed button constants and waits a frame after each key, row and section, so the
 * build is spread over many frames. Each created key goes into the keys set and is wired to
 * KeyClicked, which subclasses override along with Backspace and ClearAll. Update drives backspace
 * auto-repeat, the capsLockMode setter pushes caps state to every key, and OnValidate with
 * OnDrawGizmos preview section sizes in the editor using the same size formula.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class VXRLKeyboard_Base : MonoBehaviour
{
    /// <summary>
    /// Becomes true only at the end of Generate, after every section and key exists; it stays false
    /// while the build is still spreading over frames.
    /// </summary>
    protected bool _isInitialized;

    /// <summary>
    /// Each section here becomes one cloned VXRLKeyboardSection, and each of its rows becomes one
    /// cloned layout group.
    /// </summary>
    [KeyboardSection]
    [SerializeField]
    private KeyboardSection[] sections;

    /// <summary>
    /// Copied onto the template's images and text before any cloning, so every clone inherits the
    /// same setting.
    /// </summary>
    [Header("Other Options")]
    [SerializeField]
    private bool maskable;
    
    [SerializeField]
    private bool startInCaps;
    
    /// <summary>
    /// Applied through the capsLockMode setter once Generate has finished, so every created key
    /// picks it up.
    /// </summary>
    [ShowIf("startInCaps")]
    [SerializeField]
    private int startCapsMode = 2;

    [SerializeField]
    private bool useHaptics = true;

    [SerializeField]
    private bool useSoundFX = true;

    /// <summary>
    /// One entry per configured section, at the same index. Generate fills the array before its
    /// first frame wait.
    /// </summary>
    protected VXRLKeyboardSection[] sectionObjects;

    /// <summary>
    /// Shared by Generate and OnValidate, so the runtime sizes and the editor preview agree; all
    /// three are in RectTransform size units.
    /// </summary>
    private const int buttonSize = 160, buttonSpacing = 30, sectionSpacing = 100;

    [Header("References")]
    [SerializeField]
    private VXRLKeyboardSection templateSection;

    [SerializeField]
    protected Image secondaryLoading;

    [SerializeField]
    private AudioSource audioSource;

    /// <summary>
    /// Holds every key that Generate activates, so the caps setter can update all keys at once.
    /// Because it is a HashSet, adding the same key twice has no effect.
    /// </summary>
    protected readonly HashSet<VXRLKeyboardKey> keys = new();


    /// <summary>
    /// Handed to a UIButton key through SetEvents; both events receive the key as their argument.
    /// </summary>
    [Serializable]
    public struct ButtonEvent
    {
        public UnityEvent<VXRLKeyboardKey> onPointerDown;
        public UnityEvent<VXRLKeyboardKey> onPointerUp;
    }
    
    /// <summary>
    /// CharacterRange makes one key per character, while each other type makes a single key.
    /// UIButton outputs an empty string and carries its events, and WebViewButton outputs "//"
    /// followed by webViewKeyValue.
    /// </summary>
    public enum KeyType
    {
        CharacterRange,
        String,
        StringWithLabel,
        UIButton,
        WebViewButton
    }

    /// <summary>
    /// The private predicates at the bottom drive the ShowIf attributes, so the inspector shows the
    /// fields that the chosen key type reads.
    /// </summary>
    [Serializable]
    public class KeyOnRow
    {
        public KeyType keyType;
        
        [ShowIf("shouldShowOutput")]
        [AllowNesting]
        public string buttonOutput;
        
        [ShowIf("shouldChooseLabelOrImage")]
        [AllowNesting]
        public bool useImage;

        [ShowIf("shouldShowLabel")]
        [AllowNesting]
        public string buttonLabel;

        [ShowIf("keyType", KeyType.WebViewButton)]
        [AllowNesting]
        public string webViewKeyValue;

        [ShowIf("shouldShowImage")]
        [AllowNesting]
        public Sprite buttonImage;
        
        /// <summary>
        /// Scales a key's width and its share of the row width. CharacterRange keys ignore it and
        /// count as one unit each.
        /// </summary>
        [HideIf("keyType", KeyType.CharacterRange)]
        [AllowNesting]
        public float buttonWidthMultiplier = 1f;

        [ShowIf("keyType", KeyType.CharacterRange)]
        [Tooltip("One button will be made for each character")]
        [AllowNesting]
        public string characters;
        
        [ShowIf("keyType", KeyType.UIButton)]
        [AllowNesting]
        public ButtonEvent buttonEvent;
        
        private bool shouldChooseLabelOrImage =>
            keyType == KeyType.StringWithLabel || keyType == KeyType.UIButton || keyType == KeyType.WebViewButton;

        private bool shouldShowOutput => keyType == KeyType.String || keyType == KeyType.StringWithLabel;
        private bool shouldShowLabel => shouldChooseLabelOrImage && !useImage;
        private bool shouldShowImage => shouldChooseLabelOrImage && useImage;
    }

    [Serializable]
    public class KeyboardRow
    {
        [KeyboardKey]
        public KeyOnRow[] keyboardKeys;
        
        public float buttonSpacingMultiplier = 1f;
    }

    [Serializable]
    public struct KeyboardSection
    {
        [KeyboardRow]
        public KeyboardRow[] rows;
        
        public bool beginDisabled;
        
        /// <summary>
        /// Written by OnValidate for the editor preview; Generate computes sizes itself and does
        /// not read this.
        /// </summary>
        [ReadOnly]
        public Vector2 calculatedSize;
    }
    
    /// <summary>
    /// Generate is not awaited, so Start returns at once and the keyboard is built over later
    /// frames; check _isInitialized before relying on the keys.
    /// </summary>
    protected virtual void Start()
    {
        Generate();
    }

    /// <summary>
    /// Builds the sections in order. Each section clone starts inactive with its loading image on,
    /// and its size and content are set only after all its rows are built.
    /// </summary>
    private async Task Generate() //Generates the keyboard from the sections
    {
        // This must run before any Instantiate below, because clones copy the template's current
        // state.
        templateSection.image.maskable = maskable;
        templateSection.loading.maskable = maskable;
        templateSection.border.maskable = maskable;
        templateSection.key.button.image.maskable = maskable;
        templateSection.key.text.maskable = maskable;
        templateSection.key.icon.maskable = maskable;
        secondaryLoading.maskable = maskable;
        
        sectionObjects = new VXRLKeyboardSection[sections.Length];
        
        for (int sectionIndex = 0; sectionIndex < sections.Length; sectionIndex++)
        {
            VXRLKeyboardSection sectionObject = Instantiate(templateSection, transform);
            // The section object stays inactive here; EnableSection is what makes it visible.
            sectionObject.gameObject.SetActive(false);

            sectionObject.loading.gameObject.SetActive(true);
            
            // Carried onto the clone for other code to read; Generate itself does not act on it.
            sectionObject.beginDisabled = sections[sectionIndex].beginDisabled;

            sectionObjects[sectionIndex] = sectionObject;
            
            float sectionWidth = 0;
            float sectionHeight = 0;
            
            KeyboardRow[] rows = sections[sectionIndex].rows;
            for (int rowIndex = 0; rowIndex < rows.Length; rowIndex++)
            {
                KeyboardRow thisRow = rows[rowIndex];
                
                float rowWidth = 0;
                int keyCount = 0;
                
                // The row is cloned from the section's own row template and stays inactive until
                // all its keys are placed.
                HorizontalLayoutGroup horizontalLayout = Instantiate(sectionObject.row, sectionObject.content);
                KeyOnRow[] keyboardKeys = thisRow.keyboardKeys;
                
                foreach (var keyOnRow in keyboardKeys)
                {
                    VXRLKeyboardKey keyObject = null;
                    
                    switch (keyOnRow.keyType)
                    {
                        case KeyType.CharacterRange:
                            // Each character key is set up and wired inside this loop, because the
                            // shared code after the switch handles a single key; afterwards
                            // keyObject holds the last character's key.
                            foreach (var c in keyOnRow.characters)
                            {
                                keyObject = Instantiate(sectionObject.key, horizontalLayout.transform);
                                keyObject.gameObject.SetActive(true);
                                keys.Add(keyObject);
                                
                                keyObject.ConnectAudioSource(this);
                                keyObject.OnKeyClickSendText += KeyClicked;
                                
                                keyObject.text.text = c.ToString();
                                keyObject.SetOutput(c.ToString());
                                
                                // On hover, the key's rect grows by 30 in width and its button
                                // image grows by 30 in both directions, starting from the key's
                                // current size. For example, a 160 by 160 key becomes 190 by 160,
                                // with its image at 190 by 190.
                                VXRLGenericHoverEffect.HoverEffect btnObjectWidth = new VXRLGenericHoverEffect.HoverEffect()
                                {
                                    rectTransform = keyObject.rectTransform,
                                    property = VXRLGenericHoverEffect.HoverEffect.Property.SizeDelta,
                                    startVector = keyObject.rectTransform.sizeDelta,
                                    endVector = new Vector2(keyObject.rectTransform.sizeDelta.x + 30, keyObject.rectTransform.sizeDelta.y) 
                                };
                                VXRLGenericHoverEffect.HoverEffect visualObjectWidth = new VXRLGenericHoverEffect.HoverEffect()
                                {
                                    rectTransform = keyObject.button.image.rectTransform,
                                    property = VXRLGenericHoverEffect.HoverEffect.Property.SizeDelta,
                                    startVector = keyObject.rectTransform.sizeDelta,
                                    endVector = new Vector2(keyObject.rectTransform.sizeDelta.x + 30, keyObject.rectTransform.sizeDelta.y + 30) 
                                };
                                
                                keyObject.hoverEffect.AddHoverEffect(btnObjectWidth);
                                keyObject.hoverEffect.AddHoverEffect(visualObjectWidth);
                        
                                // Waits one frame per character; the wait after the switch then
                                // adds one more frame for the whole range.
                                await Awaitable.NextFrameAsync();
                            }
                            break;
                        case KeyType.String:
                            keyObject = Instantiate(sectionObject.key, horizontalLayout.transform);
                            keyObject.text.text = keyOnRow.buttonOutput;
                            keyObject.SetOutput(keyOnRow.buttonOutput);
                            break;
                        case KeyType.StringWithLabel:
                            keyObject = Instantiate(sectionObject.key, horizontalLayout.transform);
                            keyObject.text.gameObject.SetActive(!keyOnRow.useImage);
                            // Label and icon exclude each other: useImage turns one on and clears
                            // the other.
                            keyObject.text.text = !keyOnRow.useImage ? keyOnRow.buttonLabel : "";
                            keyObject.icon.gameObject.SetActive(keyOnRow.useImage);
                            keyObject.icon.sprite = keyOnRow.useImage ? keyOnRow.buttonImage : null;
                            keyObject.SetOutput(keyOnRow.buttonOutput);
                            break;
                        case KeyType.UIButton:
                            keyObject = Instantiate(sectionObject.key, horizontalLayout.transform);
                            keyObject.text.gameObject.SetActive(!keyOnRow.useImage);
                            keyObject.text.text = !keyOnRow.useImage ? keyOnRow.buttonLabel : "";
                            keyObject.icon.gameObject.SetActive(keyOnRow.useImage);
                            keyObject.icon.sprite = keyOnRow.useImage ? keyOnRow.buttonImage : null;
                            // UIButton keys send an empty output and carry the configured pointer
                            // events instead.
                            keyObject.SetOutput("");
                            keyObject.SetEvents(keyOnRow.buttonEvent.onPointerDown, keyOnRow.buttonEvent.onPointerUp);
                            break;
                        case KeyType.WebViewButton:
                            keyObject = Instantiate(sectionObject.key, horizontalLayout.transform);
                            keyObject.text.gameObject.SetActive(!keyOnRow.useImage);
                            keyObject.text.text = !keyOnRow.useImage ? keyOnRow.buttonLabel : "";
                            keyObject.icon.gameObject.SetActive(keyOnRow.useImage);
                            keyObject.icon.sprite = keyOnRow.useImage ? keyOnRow.buttonImage : null;
                            // The output is "//" followed by the value, so a webViewKeyValue of
                            // "Enter" gives "//Enter".
                            keyObject.SetOutput("//" + keyOnRow.webViewKeyValue);
                            break;
                        default:
                            Debug.LogError("unknown key type for keyboard");
                            // The continue skips activation, width counting and the frame wait for
                            // this entry, so the row is sized without it.
                            continue;
                    }
                    
                    // Character keys were already activated and registered, so only the row totals
                    // change here. Each character counts as one width unit.
                    if (keyOnRow.keyType == KeyType.CharacterRange)
                    {
                        rowWidth += keyOnRow.characters.Length;
                        keyCount += keyOnRow.characters.Length;
                    }
                    else
                    {
                        keyObject.gameObject.SetActive(true);
                        keys.Add(keyObject);
                        
                        keyObject.ConnectAudioSource(this);
                        keyObject.OnKeyClickSendText += KeyClicked;
                                        
                        rowWidth += keyOnRow.buttonWidthMultiplier;
                        keyCount++;
                        
                        // Only the x size is scaled; for example, a 160-wide key with multiplier
                        // 2.5 becomes 400 wide, and the hover effects below start from that size.
                        keyObject.rectTransform.sizeDelta = new Vector2(keyObject.rectTransform.sizeDelta.x * keyOnRow.buttonWidthMultiplier, keyObject.rectTransform.sizeDelta.y);
                        
                        
                        VXRLGenericHoverEffect.HoverEffect btnObjectWidth = new VXRLGenericHoverEffect.HoverEffect()
                        {
                            rectTransform = keyObject.rectTransform,
                            property = VXRLGenericHoverEffect.HoverEffect.Property.SizeDelta,
                            startVector = keyObject.rectTransform.sizeDelta,
                            endVector = new Vector2(keyObject.rectTransform.sizeDelta.x + 30, keyObject.rectTransform.sizeDelta.y) 
                        };
                        VXRLGenericHoverEffect.HoverEffect visualObjectWidth = new VXRLGenericHoverEffect.HoverEffect()
                        {
                            rectTransform = keyObject.button.image.rectTransform,
                            property = VXRLGenericHoverEffect.HoverEffect.Property.SizeDelta,
                            startVector = keyObject.rectTransform.sizeDelta,
                            endVector = new Vector2(keyObject.rectTransform.sizeDelta.x + 30, keyObject.rectTransform.sizeDelta.y + 30) 
                        };
                        
                        keyObject.hoverEffect.AddHoverEffect(btnObjectWidth);
                        keyObject.hoverEffect.AddHoverEffect(visualObjectWidth);
                    }
                    
                    await Awaitable.NextFrameAsync();
                }
                
                horizontalLayout.gameObject.SetActive(true);
                // Width units times buttonSize, plus the gaps between keys scaled by the row
                // multiplier, plus 120 of padding. Ten character keys at multiplier 1 give 10 ×
                // 160 + 9 × 30 + 120 = 1990.
                rowWidth = rowWidth * buttonSize + (keyCount - 1) * buttonSpacing * thisRow.buttonSpacingMultiplier + 120;

                // At multiplier 1 the layout group keeps the spacing it got from its template.
                if (thisRow.buttonSpacingMultiplier != 1)
                {
                    horizontalLayout.spacing = buttonSpacing * thisRow.buttonSpacingMultiplier;
                }

                sectionWidth = Mathf.Max(sectionWidth, rowWidth);
                // Each row adds one button height; vertical gaps are added once per section below.
                sectionHeight += buttonSize;
                
                await Awaitable.NextFrameAsync();
            }

            // Adds one gap per row plus three more, so four rows give 4 × 160 + 7 × 30 = 850.
            sectionHeight += (sections[sectionIndex].rows.Length + 3) * buttonSpacing;
            
            sectionObject.rectTransform.sizeDelta = new Vector2(sectionWidth, sectionHeight);

            // The loading image is swapped for the built content here, but the section object
            // itself stays inactive until it is enabled.
            sectionObject.loading.gameObject.SetActive(false);
            sectionObject.content.gameObject.SetActive(true);
            await Awaitable.NextFrameAsync();
        }
        
        // The caps mode is applied only after all keys exist, so every key receives it.
        if (startInCaps)
        {
            capsLockMode = startCapsMode;
        }

        _isInitialized = true;
    }

    /// <summary>
    /// Sends an output through the same path that a pressed key uses.
    /// </summary>
    public void SimulateKeyClicked(string keyOutput)
    {
        KeyClicked(keyOutput);
    }

    /// <summary>
    /// Does nothing here; subclasses override it to handle key outputs. Every key's
    /// OnKeyClickSendText is subscribed to it.
    /// </summary>
    protected virtual void KeyClicked(string keyOutput)
    {
    }

    /// <summary>
    /// Plays the click sound only when sound is enabled and a clip is assigned, then sends a 0.03 s
    /// pulse at amplitude 0.5 to the hand that matches rayInteractor.
    /// </summary>
    public void SoundAndHaptics(string rayInteractor)
    {
        if (useSoundFX && audioSource && audioSource.clip) 
            audioSource.Play();
        
        if (useHaptics)
            Haptics(rayInteractor, 0.03f, 0.5f);
    }
    
    /// <summary>
    /// A shorter, weaker pulse than a click: 0.02 s at amplitude 0.1.
    /// </summary>
    public void HoverHaptics(string rayInteractor)
    {
        if(useHaptics)
            Haptics(rayInteractor, 0.02f, 0.1f);
    }
    
    /// <summary>
    /// Picks the hand from the interactor's name. An empty name is silently ignored, and any other
    /// unrecognised name is logged as an error.
    /// </summary>
    private void Haptics(string rayInteractor, float duration, float amplitude)
    {
        if (!useHaptics) return;
        
        switch (rayInteractor)
        {
            case "Ray Interactor_L":
                LocalPlayerManager.GetInstance.LeftHand.Hand.PlayHapticVibration(duration, amplitude);
                break;
            case "Ray Interactor_R":
                LocalPlayerManager.GetInstance.RightHand.Hand.PlayHapticVibration(duration, amplitude);
                break;
            case "":
                break; 
            default:
                Debug.LogError("Trying to play haptics to interactor: " + rayInteractor);
                break;
        }
    }

    /// <summary>
    /// Indices at or beyond the number of sections are ignored.
    /// </summary>
    public void EnableSection(int section)
    {
        if (sectionObjects.Length > section)
        {
            sectionObjects[section].gameObject.SetActive(true);
        }
    }
    
    public void DisableSection(int section)
    {
        if (sectionObjects.Length > section)
        {
            sectionObjects[section].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Empty here; subclasses supply the deletion that the hold-to-repeat logic calls.
    /// </summary>
    protected virtual void Backspace()
    {
    }

    public virtual void ClearAll()
    {
    }

    /// <summary>
    /// A value of -1 means backspace is not held. Otherwise it counts seconds since the last
    /// deletion, including the head start given after repeats.
    /// </summary>
    private float backspaceTimer = -1;

    private void BackspaceInternal(bool multi)
    {
        Backspace();

        // A first press starts the timer at 0, so the first repeat comes after 0.5 s. Each repeat
        // restarts it at 0.4, so later repeats come about every 0.1 s.
        backspaceTimer = multi ? 0.4f : 0;
    }

    public void BackspaceHoldDown()
    {
        BackspaceInternal(false);
    }

    /// <summary>
    /// Resetting the timer to -1 stops Update from counting and repeating.
    /// </summary>
    public void BackspaceLetGo()
    {
        backspaceTimer = -1;
    }

    void Update()
    {
        if (backspaceTimer >= 0)
        {
            backspaceTimer += Time.deltaTime;
        }

        // For example, holding from 0 s deletes again at about 0.5 s, 0.6 s, 0.7 s and so on,
        // until BackspaceLetGo is called.
        if (backspaceTimer > 0.5f)
        {
            BackspaceInternal(true);
        }
    }
    
    /// <summary>
    /// Icons for the caps key, picked by the capsLockMode setter for modes 0, 1 and 2.
    /// </summary>
    [Serializable]
    internal struct CapsImages
    {
        public Sprite imageOff;
        public Sprite imageOnTemp;
        public Sprite imageOnFull;
    }

    [SerializeField]
    private CapsImages capsImages;

    /// <summary>
    /// Set only by CapsLockButton, so the caps icon is not updated until that button has been
    /// pressed once.
    /// </summary>
    private VXRLKeyboardKey cachedCapsKey;
    
    private int _capsLockMode;

    // 0: Off
    // 1: Temp Caps
    // 2: Full Caps
    protected static class CapsLockMode { public const int Off = 0, On = 1; }

    /// <summary>
    /// Setting any value updates every key's caps flag, which is on for 1 or 2, and also updates
    /// the icon of the known caps key if there is one. Values outside 0 to 2 show the off icon and
    /// leave the keys uncapped.
    /// </summary>
    protected int capsLockMode
    {
        get => _capsLockMode;
        set
        {
            _capsLockMode = value;

            foreach (var keyObj in keys)
            {
                keyObj.caps = capsLockMode == 1 || capsLockMode == 2;
            }
            
            if (cachedCapsKey)
            {
                Image caps = cachedCapsKey.icon;
                caps.sprite = value switch
                {
                    0 => capsImages.imageOff,
                    1 => capsImages.imageOnTemp,
                    2 => capsImages.imageOnFull,
                    _ => capsImages.imageOff
                };
            }
        }
    }

    public void CapsLockButton(VXRLKeyboardKey pressedKey)
    {
        cachedCapsKey = pressedKey;
        // Cycles the mode 0 → 1 → 2 → 0.
        int newLockValue = (capsLockMode + 1) % 3;
        capsLockMode = newLockValue;
    }

    /// <summary>
    /// Editor-only preview of section sizes. Sections marked beginDisabled are skipped and keep
    /// whatever calculatedSize they had before.
    /// </summary>
    void OnValidate()
    {
        if (Application.isPlaying) return;
        
        for (int sectionIndex = 0; sectionIndex < sections.Length; sectionIndex++)
        {
            if (!sections[sectionIndex].beginDisabled)
            {
                float sectionWidth = 0;
                float sectionHeight = 0;
                
                foreach (KeyboardRow thisRow in sections[sectionIndex].rows)
                {
                    int keyCount = 0;
                    float rowWidth = 0;
                    foreach (KeyOnRow keyOnRow in thisRow.keyboardKeys)
                    {
                        if (keyOnRow.keyType == KeyType.CharacterRange)
                        {
                            rowWidth += keyOnRow.characters.Length;
                            keyCount += keyOnRow.characters.Length;
                        }
                        else
                        {
                            rowWidth += keyOnRow.buttonWidthMultiplier;
                            keyCount++;
                        }
                    }

                    // Uses the same formula as Generate, so the preview matches the built size.
                    rowWidth = rowWidth * buttonSize + (keyCount - 1) * buttonSpacing * thisRow.buttonSpacingMultiplier + 120;

                    sectionWidth = Mathf.Max(sectionWidth, rowWidth);
                    sectionHeight += buttonSize;
                }

                sectionHeight += (sections[sectionIndex].rows.Length + 3) * buttonSpacing;
                sections[sectionIndex].calculatedSize = new Vector2(sectionWidth, sectionHeight);
            }
        }
    }

    /// <summary>
    /// Editor tool for viewing the keyboards dimensions before running it in play
    /// </summary>
    void OnDrawGizmos()
    {
        if (Application.isPlaying) return;
        if (sections == null) return;
        
        Gizmos.color = Color.cyan;

        // Enabled sections are laid side by side: their widths add up with a sectionSpacing gap
        // after each one, and the height is that of the tallest.
        float totalWidth = 0;
        float totalHeight = 0;
        foreach (KeyboardSection s in sections)
        {
            if (!s.beginDisabled)
            {
                totalWidth += s.calculatedSize.x + sectionSpacing;
                totalHeight = Mathf.Max(totalHeight, s.calculatedSize.y);
            }
        }

        // Removes the gap counted after the last section. Two sections 1990 and 800 wide give 1990
        // + 100 + 800 + 100 − 100 = 2890.
        totalWidth -= sectionSpacing;
        
        Vector2 pivotCenter = (transform as RectTransform).pivot;
        // Shifts the boxes so they sit relative to the RectTransform pivot; with a pivot of 0.5,
        // 0.5 the offset is zero and the boxes are centred on the transform.
        Vector3 offset = new Vector3(totalWidth * (pivotCenter.x - 0.5f), totalHeight * (pivotCenter.y - 0.5f), 0);
        
        // Draws in the transform's local space, so the boxes use the same units as the
        // RectTransform sizes.
        Gizmos.matrix = transform.localToWorldMatrix;
        
        // This is the left edge of the first box. For a total width of 2890 with a centred pivot,
        // x starts at −1445, so a first box 1990 wide is centred at −450.
        float x = -totalWidth / 2f - offset.x;
        
        foreach (KeyboardSection s in sections)
        {
            if (!s.beginDisabled)
            {
                Vector2 csv = s.calculatedSize;
                Gizmos.DrawWireCube(new Vector3(x + csv.x / 2f, -offset.y, 0), new Vector3(csv.x, csv.y, 0));
                x += csv.x + sectionSpacing;
            }
        }
        
        // Restores the default matrix so that later gizmo drawing is not affected.
        Gizmos.matrix = Matrix4x4.identity;
    }
}
