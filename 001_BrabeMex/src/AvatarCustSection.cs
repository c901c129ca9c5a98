/*
 * Builds and filters one collapsible section of the avatar customization menu. Init, called by the
 * menu manager for each tab, creates one button per creator entry. The buttons are then shown or
 * hidden by race and by the compatibility value of the dependency section. A wardrobe section
 * first waits for the avatar to exist, then reads the item worn in its slot to set its own
 * currentCompatible. It then refilters and pushes the refresh to every section that registered
 * itself as dependent in Start. SelectSection flips isOpen and asks the tab to update, and
 * SetLocationAndHeight places and resizes the section.
 */
using LucidSightTools;
using NaughtyAttributes;
using System;
using System.Collections;
using System.Collections.Generic;
using UMA;
using UMA.CharacterSystem;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class AvatarCustSection : MonoBehaviour
{
    /// <summary>
    /// Sections that name this one as their custSectionDependency. Each adds itself here from its
    /// own Start, and every refilter here calls their OnButtonUpdated.
    /// </summary>
    private List<AvatarCustSection> dependentCustSections = new List<AvatarCustSection>();
    /// <summary>
    /// Filled by Init in creator order. It stays empty until then, so the activation calls in Start
    /// and OnEnable do nothing before Init.
    /// </summary>
    private List<AvatarCustButton> buttons = new List<AvatarCustButton>();

    [HideInInspector] public CustomizationsMenuManager menuContentManager;
    [HideInInspector] public PlayerCustTab tab;

    [SerializeField] GameObject selected;
    [SerializeField] RectTransform content;
    [SerializeField] Transform grid;
    /// <summary>
    /// When true, Init records the content's height at that moment as MaxSize; otherwise MaxSize
    /// stays 0.
    /// </summary>
    [SerializeField] bool setAsMaxSize = false;

    public bool isOpen = false;
    /// <summary>
    /// Set only at the end of Init, so OnEnable skips refiltering until the buttons exist.
    /// </summary>
    private bool isInit = false;

    private RectTransform rectTransform;

    /// <summary>
    /// Read fresh on every access and may be null early on, which is what
    /// DelayActivateCompatibleButtons waits out.
    /// </summary>
    private AvatarCustomizeController customizeController { get => VXRLMenu.Other.ExternalReferences.avatarCustomizeController; }
    public float MaxSize { get; private set; }

    [SerializeField] AvatarCustSection custSectionDependency;
    public AvatarConstants.Customization customization;
    AvatarConstants.Race currentRace;
    /// <summary>
    /// Filter value that dependent sections read. It starts at All, which hides nothing, and is
    /// changed only when a worn wardrobe item matches one of this section's buttons.
    /// </summary>
    [HideInInspector] public AvatarConstants.ItemCompatibility currentCompatible = AvatarConstants.ItemCompatibility.All;

    [AllowNesting]
    [ShowIf(nameof(IsWardrobeItem))]
    public AvatarConstants.Slot wardrobeSlot;
    [AllowNesting]
    [ShowIf(nameof(IsSharedColor))]
    public AvatarConstants.SharedColor sharedColor;

    /// <summary>
    /// Sections hidden and closed when the worn item's button says it cannot take a colour or a
    /// logo.
    /// </summary>
    public AvatarCustSection colorSection;
    public AvatarCustSection logoSection;

    private bool IsWardrobeItem
    {
        get
        {
            return customization == AvatarConstants.Customization.WardrobeItem;
        }
    }

    private bool IsSharedColor
    {
        get
        {
            return customization == AvatarConstants.Customization.SharedColor;
        }
    }

    [SerializeField] AvatarCustButtonCreator[] buttonsToCreate;
    public AvatarCustButtonCreator[] GetButtonsToCreate
    {
        get { return buttonsToCreate; }
    }

    /// <summary>
    /// Refilters each time the section is shown, since race or worn items may have changed while it
    /// was hidden. Wardrobe sections go through the coroutine so the worn item is read again first.
    /// </summary>
    private void OnEnable()
    {
        if (!isInit)
        {
            return;
        }

        if (buttons != null && buttons.Count > 0)
        {
            if (IsWardrobeItem)
            {
                StartCoroutine(DelayActivateCompatibleButtons());
            }
            else
            {
                ActivateCompatibleButtons();
            }
        }
    }

    private void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        menuContentManager = VXRLMenu.Profile.AvatarMenuContentManager;

        if (custSectionDependency)
        {
            // Registers here so the dependency's later refilters reach this section.
            custSectionDependency.AddDependentSection(this);
        }

        if (buttons != null && buttons.Count > 0)
        {
            if (IsWardrobeItem)
            {
                StartCoroutine(DelayActivateCompatibleButtons());
            }
            else
            {
                ActivateCompatibleButtons();
            }
        }
    }

    public void Init(PlayerCustTab toSet)
    {
        tab = toSet;

        foreach (AvatarCustButtonCreator toCreate in GetButtonsToCreate)
        {
            // The creator keeps a link to its button, and the button is parented under grid so the
            // layout places it.
            AvatarCustButton avatarCustButton = Instantiate(menuContentManager.buttonTemplate, grid);
            toCreate.avatarCustButton = avatarCustButton;

            if (toCreate.displayType == AvatarCustButtonCreator.DisplayType.Color)
            {
                // For colour entries the value doubles as an HTML colour string, so "#FF0000"
                // tints the display image red.
                ColorUtility.TryParseHtmlString(toCreate.value, out Color color);
                avatarCustButton.displayImage.color = color;
            }
            else if (toCreate.displayType == AvatarCustButtonCreator.DisplayType.Image)
            {
                avatarCustButton.displayImage.sprite = toCreate.displayPicture;
            }

            avatarCustButton.gameObject.SetActive(true);

            // The button value must equal the recipe file name for wardrobe entries, because
            // DelayActivateCompatibleButtons finds the worn item by comparing it with recipe.name.
            avatarCustButton.name = toCreate.value;

            avatarCustButton.Setup(toCreate.compatibleRace, customization, sharedColor, wardrobeSlot, toCreate.value, toCreate.itemCompatibility, toCreate.newCompatibility, this, toCreate.isColorable, toCreate.isLogoable);
            buttons.Add(avatarCustButton);
        }

        MaxSize = setAsMaxSize ? content.sizeDelta.y : 0;

        isInit = true;
    }

    public void AddDependentSection(AvatarCustSection section)
    {
        dependentCustSections.Add(section);
    }

    private IEnumerator DelayActivateCompatibleButtons()
    {
        // Polls once per frame until both the controller and its avatar exist.
        yield return new WaitUntil(() => customizeController != null && customizeController.umaAvatar != null);

        if (IsWardrobeItem)
        {
            // The slot enum's name is used as the UMA wardrobe slot key.
            UMATextRecipe recipe = customizeController.umaAvatar.GetWardrobeItem(wardrobeSlot.ToString());
            // With nothing worn in the slot, currentCompatible keeps its previous value.
            if (recipe)
            {
                foreach (AvatarCustButton avatarCustButton in buttons)
                {
                    // The worn item sets the compatibility that dependent sections filter by,
                    // and hides the colour and logo sections it does not support.
                    if (avatarCustButton.value == recipe.name)
                    {
                        currentCompatible = avatarCustButton.newCompatibility;

                        if (!avatarCustButton.isColorable && colorSection)
                        {
                            colorSection.gameObject.SetActive(false);
                            colorSection.SelectSection(false);
                        }

                        if (!avatarCustButton.isLogoable && logoSection)
                        {
                            logoSection.gameObject.SetActive(false);
                            logoSection.SelectSection(false);
                        }
                        // Only the first button whose value matches the worn recipe is used.
                        break;
                    }
                }
            }
        }

        // Order matters: this section filters itself first, then dependents read the
        // currentCompatible just set.
        ActivateCompatibleButtons();
        PropogateCompatibleButtonActivation();
    }

    public void OnButtonUpdated()
    {
        ActivateCompatibleButtons();
        PropogateCompatibleButtonActivation();
    }

    /// <summary>
    /// Each dependent's OnButtonUpdated propagates again, so a refresh walks down the whole
    /// dependency chain.
    /// </summary>
    private void PropogateCompatibleButtonActivation()
    {
        foreach (AvatarCustSection section in dependentCustSections)
        {
            section.OnButtonUpdated();
        }
    }

    /// <summary>
    /// Race All means the button fits every race. After the race check, a shown button is hidden
    /// only when both it and the dependency name a specific compatibility and the two differ. All
    /// on either side always passes.
    /// </summary>
    private void ActivateCompatibleButtons()
    {
        currentRace = customizeController.GetRace();
        var compat = AvatarConstants.ItemCompatibility.All;
        if (custSectionDependency)
        {
            compat = custSectionDependency.currentCompatible;
        }

        foreach (AvatarCustButton button in buttons)
        {
            // Race check first: All always shows, a matching race shows, and any other race hides.
            if (button.race == AvatarConstants.Race.All)
            {
                button.gameObject.SetActive(true);
            }
            else if (button.race != currentRace)
            {
                button.gameObject.SetActive(false);
            }
            else
            {
                button.gameObject.SetActive(true);
            }

            // Example: if the dependency's value is A and the button's is B, the button is hidden.
            // A button set to All stays shown, and it also stays shown when the dependency is All.
            // Buttons already hidden by race are not checked.
            if (button.gameObject.activeSelf && compat != AvatarConstants.ItemCompatibility.All && button.itemCompatibility != AvatarConstants.ItemCompatibility.All && button.itemCompatibility != compat)
            {
                Debug.Log("Button Value Contains Item Compatibility: " + button.itemCompatibility);
                button.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// yPos is measured downward; the section's anchored y ends at -yPos.
    /// </summary>
    public void SetLocationAndHeight(float yPos, float height, bool immediate)
    {

        if (immediate)
        {
            // The parent layout is recalculated before the height is set, then rebuilt afterwards,
            // so siblings take the new size in the same frame.
            var rect = base.transform.parent.GetComponent<LayoutGroup>();
            if (rect)
            {
                rect.CalculateLayoutInputHorizontal();
                rect.CalculateLayoutInputVertical();
                rect.SetLayoutHorizontal();
                rect.SetLayoutVertical();
            }

            content.sizeDelta = new Vector2(content.sizeDelta.x, height);
            if (isOpen)
            {
                selected.transform.localEulerAngles = Vector3.forward * -180;
            }
            else
            {
                selected.transform.localEulerAngles = Vector3.zero;
            }
            LayoutRebuilder.ForceRebuildLayoutImmediate(base.transform.parent.GetComponent<RectTransform>());
            return;
        }

        // Both tweens start from the current values, so a call made mid-animation continues
        // smoothly from where things are.
        float originalLoc = rectTransform.anchoredPosition.y;
        float originalHeight = content.sizeDelta.y;

        LeanTween.value(base.gameObject, originalLoc, -yPos, 0.25f).setOnUpdate((val) =>
        {
            // With an unrotated transform, up is (0,1,0), so anchoredPosition becomes (0, val) and
            // x is reset to 0.
            rectTransform.anchoredPosition = transform.up * val;
        }).setEase(LeanTweenType.easeOutQuad);

        LeanTween.value(content.gameObject, originalHeight, height, 0.25f).setOnUpdate((val) =>
        {
            content.sizeDelta = new Vector2(content.sizeDelta.x, val);
        }).setEase(LeanTweenType.easeOutQuad);

        if (isOpen)
        {
            // The arrow tweens to -179 degrees, while the immediate path sets -180.
            LeanTween.rotateLocal(selected, Vector3.forward * -179, 0.25f).setEase(LeanTweenType.easeOutQuad);
        }
        else
        {
            LeanTween.rotateLocal(selected, Vector3.zero, 0.25f).setEase(LeanTweenType.easeOutQuad);
        }
    }

    /// <summary>
    /// Sets the state explicitly and passes true to UpdateSections; the toggle overload below
    /// passes false.
    /// </summary>
    public void SelectSection(bool open)
    {
        isOpen = open;
        tab.UpdateSections(true);
    }

    public void SelectSection()
    {
        isOpen = !isOpen;
        tab.UpdateSections(false);
    }

    /// <summary>
    /// One inspector entry describing a button to create; Init fills avatarCustButton once the
    /// button exists.
    /// </summary>
    [Serializable]
    public class AvatarCustButtonCreator
    {
        public enum DisplayType { Image, Color };

        [Tooltip("For Race Changes, use the prefab name.  For Color Changes, use # followed by the hex value.  For Wardrobe Changes, use the actual recipe file name.  To clear the slot, use 'None'.")]
        public string value;
        public AvatarConstants.Race compatibleRace;
        public DisplayType displayType;

        [AllowNesting]
        [ShowIf(nameof(IsImage))]
        public Sprite displayPicture;
        [AllowNesting]
        [ShowIf(nameof(IsSharedColor))]
        public Color colorPicker;

        [Tooltip("If this item isn't found in the compatibiliy list, leave as \"All\"")]
        public AvatarConstants.ItemCompatibility itemCompatibility;
        [Tooltip("Sets current compatibility so other sections know what compatible items to show")]
        public AvatarConstants.ItemCompatibility newCompatibility;
        public bool isColorable = true;
        public bool isLogoable = false;

        [HideInInspector] public AvatarCustButton avatarCustButton;

        private bool IsImage
        {
            get
            {
                return displayType == DisplayType.Image;
            }
        }

        private bool IsSharedColor
        {
            get
            {
                return displayType == DisplayType.Color;
            }
        }
    }
}
