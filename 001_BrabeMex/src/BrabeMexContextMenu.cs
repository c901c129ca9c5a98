/*
 * Builds a context menu from a provider's element list. Init sets the title, icon and close
 * button, optionally starts following the provider, then walks the elements in order,
 * instantiating and wiring a prefab for most modes under the current anchor. SCROLL elements move
 * the anchor between root and a new scroll view's content. Update repositions the menu each frame
 * while following is on. Translation bindings created for dropdown options are kept in a list so
 * OnDestroy can detach their callbacks.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BrabeMexContextMenu : MonoBehaviour
{
    [SerializeField] private Transform root;
    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private RawImage iconImage;
    [SerializeField] private Button closeButton;

    [Header("Prefabs")] [SerializeField] private GameObject textPanel;
    [SerializeField] private GameObject imagePanel;
    [SerializeField] private GameObject buttonPanel;
    [SerializeField] private GameObject logPanel;
    [SerializeField] private GameObject sliderPanel;
    [SerializeField] private GameObject scrollPanel;
    [SerializeField] private GameObject dropdownPanel;
    [SerializeField] private GameObject vxrlDropdownPanel;

    private bool _doFollow;
    private Transform _follow;
    private Vector3 _providerOffset;
    private Transform _playerHead;
    /// <summary>
    /// Flips the z of the provider offset. Local +z of the look rotation points away from the
    /// player, so a positive offset z places the menu on the player's side of the provider.
    /// </summary>
    private readonly Vector3 _inverse = new Vector3(1f, 1f, -1f);
    /// <summary>
    /// Holds the dropdown option bindings made in BindTranslatedDropdownOptions; their callbacks
    /// capture option objects and the dropdown created by this menu.
    /// </summary>
    private readonly List<VXRLTranslation> _dropdownOptionTranslations = new List<VXRLTranslation>();

    /// <summary>
    /// True while a SCROLL element has opened a scroll view that a later SCROLL has not yet closed.
    /// </summary>
    private bool _scrollMode;
    /// <summary>
    /// Parent for newly instantiated element prefabs: root, or the open scroll view's content.
    /// </summary>
    private Transform _anchor;

    public Transform GetRoot()
    {
        return root;
    }

    private void OnDestroy()
    {
        // Clean up dropdown option translations
        for (int i = 0; i < _dropdownOptionTranslations.Count; i++)
        {
            // Detaches the callback so the binding no longer references this menu's options and
            // dropdown.
            _dropdownOptionTranslations[i].WithAction(null);
        }
        _dropdownOptionTranslations.Clear();
    }

    private void Update()
    {
        // Only true when Init saw provider.follow and found a main camera, so _follow and
        // _playerHead are set whenever execution passes here.
        if (!_doFollow) return;

        var toFollower = _follow.position - _playerHead.position;
        // Only the horizontal direction from head to provider is used, so the menu turns around
        // the vertical axis but never tilts.
        var rot = Quaternion.LookRotation(new Vector3(toFollower.x, 0f, toFollower.z).normalized, Vector3.up) *
                  Vector3.Scale(_providerOffset, _inverse);
        // Example: provider at (0,0,2), head at (0,1.6,0), offset (0,0.3,0.5): the flattened
        // direction is +z, the scaled offset is (0,0.3,-0.5), so the menu sits at (0,0.3,1.5),
        // half a unit toward the player.
        transform.position = _follow.position + rot;
    }

    //Canvas that needs to be repositioned for desktop non VR
    //Pinned to much closer to screen otherwise
    private void SetDesktopCanvasPriority()
    {
        if (!UniversalPlatformDetector.IsDesktopNonVR()) return;

        // Only the first direct child carrying a Canvas gets the new sorting order; the loop
        // returns right after it.
        for (int i = 0; i < transform.childCount; i++)
        {
            if (transform.GetChild(i).TryGetComponent(out Canvas childCanvas))
            {
                childCanvas.sortingOrder = 1;
                return;
            }
        }
    }

    public void Init(BrabeMexContextMenuProvider provider)
    {
        SetDesktopCanvasPriority();
        // Elements are parented to root until a SCROLL element redirects the anchor.
        _anchor = root;
        VXRLTranslationHandler.Translate(titleText, new VXRLTranslation(provider.translationKey).WithFallbackText(provider.title));
        closeButton.onClick.AddListener(provider.ForceCloseMenu);
        // A Texture converts to false when unassigned, so the icon object is hidden when the
        // provider has no icon.
        iconImage.gameObject.SetActive(provider.icon);
        iconImage.texture = provider.icon;

        if (provider.follow)
        {
            _doFollow = true;
            _follow = provider.transform;
            _providerOffset = provider.offset;
            Camera cam = Camera.main;
            if (cam != null)
            {
                _playerHead = cam.transform;
            }
            else
            {
                Debug.LogError("No main camera found in scene.");
                // Without a camera there is no head position, so the menu stays where it is placed
                // instead of following.
                _doFollow = false; // Disable following if no camera is found
            }
        }


        foreach (var menuElement in provider.elements)
        {
            switch (menuElement.mode)
            {
                case BrabeMexContextMenuElement.Mode.TEXT:
                {
                    GameObject go = Instantiate(textPanel, _anchor);
                    BrabeMexTextController controller = go.GetComponent<BrabeMexTextController>();
                    VXRLTranslationHandler.Translate(controller.text, new VXRLTranslation(menuElement.textTranslationKey).WithFallbackText(menuElement.text));
                    controller.num = menuElement.textMeshNum;
                    // The cast yields null when the assigned object does not implement
                    // ITextMeshReceiver, leaving the controller without a receiver.
                    controller.Receiver = menuElement.textMeshReceiver as ITextMeshReceiver;
                    if (menuElement.textMeshReceiver is ITextMeshReceiver r)
                    {
                        r.RegisterTextMesh(controller.text, controller.num);
                    }

                    break;
                }
                case BrabeMexContextMenuElement.Mode.LOG:
                {
                    // A LOG element whose provider does not implement ILogProvider creates no
                    // panel at all.
                    if (menuElement.logProvider is ILogProvider logProvider)
                    {
                        GameObject go = Instantiate(logPanel, _anchor);
                        BrabeMexContextMenuLogController controller = go.GetComponentInChildren<BrabeMexContextMenuLogController>();
                        logProvider.ConnectLogger(controller);
                    }

                    break;
                }
                case BrabeMexContextMenuElement.Mode.IMAGE:
                {
                    GameObject go = Instantiate(imagePanel, _anchor);
                    RawImage image = go.GetComponent<RawImage>();
                    image.texture = menuElement.image;
                    // A height of zero or less keeps the prefab's height; the width is never
                    // changed.
                    if (menuElement.imageHeight > 0f)
                    {
                        image.rectTransform.sizeDelta = new Vector2(image.rectTransform.sizeDelta.x,
                            menuElement.imageHeight);
                    }

                    // A texture provider overrides the texture set from menuElement.image above.
                    if (menuElement.textureProvider is IDefaultProvider<Texture> p)
                    {
                        image.texture = p.ProvideDefault(menuElement.imageNum);
                    }

                    break;
                }
                case BrabeMexContextMenuElement.Mode.BUTTON:
                {
                    GameObject go = Instantiate(buttonPanel, _anchor);
                    TextMeshProUGUI textMesh = go.GetComponentInChildren<TextMeshProUGUI>();
                    VXRLTranslationHandler.Translate(textMesh, new VXRLTranslation(menuElement.labelTranslationKey).WithFallbackText(menuElement.label));
                    go.GetComponent<Button>().onClick.AddListener(() => menuElement.buttonEvent.onClick.Invoke());
                    if (menuElement.buttonTextMeshReceiver is ITextMeshReceiver r)
                    {
                        r.RegisterTextMesh(textMesh, menuElement.buttonNum);
                    }

                    RawImage image = go.GetComponentInChildren<RawImage>();
                    // With an icon, the label shifts 5 units right and narrows to 55 to make room;
                    // without one, it uses the full 70 width at the origin.
                    if (menuElement.icon)
                    {
                        image.texture = menuElement.icon;
                        image.enabled = true;
                        textMesh.rectTransform.anchoredPosition = new Vector2(5, 0);
                        textMesh.rectTransform.sizeDelta = new Vector2(55, 10);
                    }
                    else
                    {
                        image.enabled = false;
                        textMesh.rectTransform.anchoredPosition = new Vector2(0, 0);
                        textMesh.rectTransform.sizeDelta = new Vector2(70, 10);
                    }

                    break;
                }
                case BrabeMexContextMenuElement.Mode.SLIDER:
                {
                    GameObject go = Instantiate(sliderPanel, _anchor);
                    Slider slider = go.GetComponentInChildren<Slider>();
                    slider.minValue = menuElement.min;
                    slider.maxValue = menuElement.max;
                    // The default is set before the listener is added, so it does not invoke
                    // sliderEvent; the provider value set below happens after, so it does when it
                    // changes the value.
                    slider.value = menuElement.defaultValue;
                    slider.wholeNumbers = menuElement.wholeNumbers;
                    // Forwards slider.value rather than the callback argument.
                    slider.onValueChanged.AddListener(_ => menuElement.sliderEvent.onValueChanged.Invoke(slider.value));
                    if (menuElement.defaultSliderValueProvider is IDefaultProvider<float> p)
                    {
                        slider.value = p.ProvideDefault(menuElement.sliderNum);
                    }

                    break;
                }
                case BrabeMexContextMenuElement.Mode.SCROLL:
                {
                    // Example: elements TEXT, SCROLL, BUTTON, BUTTON, SCROLL, TEXT put both texts
                    // under root and both buttons inside one scroll view. An unmatched SCROLL
                    // leaves every later element inside the scroll view.
                    if (_scrollMode)
                    {
                        _anchor = root;
                        _scrollMode = false;
                    }
                    else
                    {
                        _scrollMode = true;
                        // The scroll panel is always parented to root, never to the current
                        // anchor, so scroll views do not nest.
                        ScrollRect scroll = Instantiate(scrollPanel, root).GetComponentInChildren<ScrollRect>();
                        _anchor = scroll.content;
                    }

                    break;
                }
                case BrabeMexContextMenuElement.Mode.TMP_DROPDOWN:
                {
                    TMP_Dropdown tmpDropdown = Instantiate(dropdownPanel, _anchor).GetComponent<TMP_Dropdown>();
                    // Removes the prefab's own options before the element's options are added.
                    tmpDropdown.ClearOptions();
                    BindTranslatedDropdownOptions(tmpDropdown, menuElement);
                    tmpDropdown.onValueChanged.AddListener(i => menuElement.onDropdownChanged.onChange.Invoke(i));
                    if (menuElement.dropdownReceiver is ITMPDropdownReceiver r)
                    {
                        r.RegisterDropdown(tmpDropdown, menuElement.dropdownNum);
                    }

                    break;
                }
                case BrabeMexContextMenuElement.Mode.VXRL_DROPDOWN:
                {
                    VXRLDropdown vxrDropdown = Instantiate(vxrlDropdownPanel, _anchor).GetComponent<VXRLDropdown>();
                    vxrDropdown.SetItems(menuElement.vxrlDropdownOptions);
                    vxrDropdown.OnSelectionChanged.AddListener(value =>
                    menuElement.onVxrlDropdownChanged.onChange.Invoke(value));
                    if (menuElement.vxrlDropdownReceiver is IVXRLDropdownReceiver r)
                    {
                        r.RegisterDropdown(vxrDropdown, menuElement.vxrlDropdownNum);
                    }

                    break;
                }
            }
        }
    }

    private void BindTranslatedDropdownOptions(TMP_Dropdown dropdown, BrabeMexContextMenuElement menuElement)
    {
        List<TMP_Dropdown.OptionData> optionData = menuElement.dropdownOptions;
        // With no options the dropdown is left empty, even when translation keys are present.
        if (optionData == null || optionData.Count == 0)
            return;

        List<string> translationKeys = menuElement.dropdownOptionTranslationKeys;
        if (translationKeys == null || translationKeys.Count == 0)
        {
            // Without keys the element's own option objects are added and never rewritten by
            // translations.
            dropdown.AddOptions(optionData);
            return;
        }

        // Clone the option data to avoid mutating a shared inspector asset
        List<TMP_Dropdown.OptionData> clonedOptions = new List<TMP_Dropdown.OptionData>(optionData.Count);
        for (int i = 0; i < optionData.Count; i++)
        {
            TMP_Dropdown.OptionData original = optionData[i];
            // A null entry becomes an option with null text and image.
            clonedOptions.Add(new TMP_Dropdown.OptionData
            {
                text = original?.text,
                image = original?.image
            });
        }

        dropdown.AddOptions(clonedOptions);

        for (int i = 0; i < clonedOptions.Count; i++)
        {
            // The key list may be shorter than the option list. Example: three options with keys
            // "a" and "" bind only option 0; the others keep their original text.
            if (i >= translationKeys.Count || string.IsNullOrEmpty(translationKeys[i]))
                continue;

            TMP_Dropdown.OptionData option = clonedOptions[i];
            // Both locals are declared inside the loop, so each callback writes to its own option.
            TMP_Dropdown capturedDropdown = dropdown;
            VXRLTranslation binding = new VXRLTranslation(translationKeys[i])
                .WithFallbackText(option.text)
                .WithAction(translated =>
                {
                    option.text = translated;
                    // Unity's null check skips the refresh once the dropdown has been destroyed.
                    if (capturedDropdown)
                        capturedDropdown.RefreshShownValue();
                });

            // Kept so OnDestroy can clear the callback later.
            _dropdownOptionTranslations.Add(binding);
            VXRLTranslationHandler.Translate(binding);
        }
    }
}
