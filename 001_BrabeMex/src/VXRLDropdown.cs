/*
 * Builds a dropdown list by cloning a hidden template item under the template's parent, one clone
 * per string, plus an optional leading "choose one" placeholder entry. The main button opens and
 * closes the list, and clicking a clone calls back into SelectItem. SelectItem updates the button
 * text, highlights the matching clone, closes the list and may raise OnSelectionChanged. An index
 * of -1 means the placeholder or nothing is selected. If SetSelectedIndex runs before Start has
 * spawned the clones, the request is held in pendingSelectionIndex and applied when SpawnItems
 * finishes.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class VXRLDropdown : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Button mainButton;
    [SerializeField] private TMP_Text mainButtonText;
    [SerializeField] private TMP_Text mainButtonPlaceholderText;
    [SerializeField] private RectTransform dropdownObject;
    [SerializeField] private VXRLDropdownItem itemTemplate;
    
    [Header("Items")]
    [SerializeField] private List<string> items;
    
    [Header("Default Selection")]
    [SerializeField] private bool useChooseOneOption = false;

    [ShowIf(nameof(useChooseOneOption))]
    [SerializeField] private string chooseOneText = "Choose One...";

    [Header("Events")]
    public UnityEvent<int> OnSelectionChanged;
    public UnityEvent OnDropdownOpened;
    public UnityEvent OnDropdownClosed;

    private VXRLDropdownItem[] spawnedItems;
    /// <summary>
    /// -1 until a real item is chosen, and also while the placeholder is shown.
    /// </summary>
    private int selectedIndex = -1;
    private bool isOpen;
    private bool hasSpawned;
    /// <summary>
    /// Set only by SetSelectedIndex calls that arrive before the first SpawnItems; a later call
    /// replaces an earlier one.
    /// </summary>
    private int? pendingSelectionIndex;

    public int SelectedIndex => selectedIndex;
    /// <summary>
    /// Returns null for the placeholder index -1 or for any index outside the current list.
    /// </summary>
    public string SelectedText => selectedIndex >= 0 && selectedIndex < items.Count ? items[selectedIndex] : null;
    public bool IsOpen => isOpen;

    private void Start()
    {
        mainButton.onClick.AddListener(ToggleDropdown);
        dropdownObject.gameObject.SetActive(false);

        // Read before SpawnItems because SpawnItems applies and clears the pending value;
        // otherwise the default selection below would overwrite it.
        bool hasPendingSelection = pendingSelectionIndex.HasValue;
        SpawnItems();
        if (hasPendingSelection) return;

        if (useChooseOneOption)
        {
            selectedIndex = -1;
            mainButtonText.text = chooseOneText;
        }
        else if (items.Count > 0)
        {
            SelectItem(0, false);
        }
    }

    private void OnDisable()
    {
        if (isOpen)
        {
            isOpen = false;
            OnDropdownClosed?.Invoke();
        }
        dropdownObject.gameObject.SetActive(false);
    }

    private void SpawnItems()
    {
        // Removes clones from an earlier spawn, as happens when SetItems reloads, while keeping
        // the template itself so it can be cloned again.
        foreach (Transform child in itemTemplate.transform.parent)
        {
            if (child.gameObject != itemTemplate.gameObject)
            {
                Destroy(child.gameObject);
            }
        }

        // With the placeholder on, three items need four slots: the placeholder takes slot 0 and
        // the items take slots 1 to 3.
        int itemCount = useChooseOneOption ? items.Count + 1 : items.Count;
        spawnedItems = new VXRLDropdownItem[itemCount];
        
        int offset = 0;
        if (useChooseOneOption)
        {
            VXRLDropdownItem chooseOneItem = Instantiate(itemTemplate, itemTemplate.transform.parent);
            chooseOneItem.gameObject.SetActive(true);
            // The placeholder carries index -1, so clicking it selects -1.
            chooseOneItem.Initialize(this, -1, chooseOneText, true);
            spawnedItems[offset++] = chooseOneItem;
        }

        for (int i = 0; i < items.Count; i++)
        {
            VXRLDropdownItem item = Instantiate(itemTemplate, itemTemplate.transform.parent);
            item.gameObject.SetActive(true);
            item.Initialize(this, i, items[i], false);
            spawnedItems[offset++] = item;
        }

        // The template is hidden only after cloning, and each clone is activated explicitly, so
        // the template never shows as an extra entry.
        itemTemplate.gameObject.SetActive(false);
        hasSpawned = true;

        if (pendingSelectionIndex.HasValue)
        {
            // The deferred selection always raises OnSelectionChanged here and is then cleared.
            SelectItem(pendingSelectionIndex.Value, true);
            pendingSelectionIndex = null;
        }
    }

    public void ToggleDropdown()
    {
        isOpen = !isOpen;
        dropdownObject.gameObject.SetActive(isOpen);
        
        if (isOpen)
            OnDropdownOpened?.Invoke();
        else
            OnDropdownClosed?.Invoke();
    }

    /// <summary>
    /// Does nothing if the list is already closed, so OnDropdownClosed fires only once per close.
    /// </summary>
    public void CloseDropdown()
    {
        if (isOpen)
        {
            isOpen = false;
            dropdownObject.gameObject.SetActive(false);
            OnDropdownClosed?.Invoke();
        }
    }

    public void SelectItem(int index, bool invokeEvent = true)
    {
        selectedIndex = index;
        
        // displayText falls back to chooseOneText for any index outside the list, for example -1.
        bool isPlaceholder = index == -1 && useChooseOneOption;
        string displayText = index >= 0 && index < items.Count ? items[index] : chooseOneText;
        
        // When a separate placeholder label is assigned, the two labels swap visibility; otherwise
        // mainButtonText shows both the placeholder and item text.
        if (mainButtonPlaceholderText)
        {
            mainButtonPlaceholderText.gameObject.SetActive(isPlaceholder);
            mainButtonText.gameObject.SetActive(!isPlaceholder);
            
            if (isPlaceholder)
            {
                mainButtonPlaceholderText.text = displayText;
            }
            else
            {
                mainButtonText.text = displayText;
            }
        }
        else
        {
            mainButtonText.text = displayText;
        }

        UpdateItemVisuals();
        CloseDropdown();

        if (invokeEvent)
            OnSelectionChanged?.Invoke(selectedIndex);
    }

    private void UpdateItemVisuals()
    {
        if (spawnedItems == null) return;

        for (int i = 0; i < spawnedItems.Length; i++)
        {
            // With the placeholder on, slots are shifted by one, so selectedIndex 2 highlights
            // slot 3 and slot 0 matches -1.
            int itemIndex = useChooseOneOption ? i - 1 : i;
            spawnedItems[i].SetSelected(itemIndex == selectedIndex);
        }
    }

    public void SetItems(List<string> newItems)
    {
        items = newItems;
        SpawnItems();
        
        // Resets the selection to the placeholder or the first item without raising
        // OnSelectionChanged.
        if (useChooseOneOption)
        {
            selectedIndex = -1;
            mainButtonText.text = chooseOneText;
        }
        else if (items.Count > 0)
        {
            SelectItem(0, false);
        }
    }

    public void SetSelectedIndex(int index, bool invokeEvent = true)
    {
        // Only -1 through items.Count - 1 are accepted, and -1 only when the placeholder option is
        // on; any other value is ignored silently.
        if (index < -1 || index >= items.Count)
            return;
            
        if (index == -1 && !useChooseOneOption)
            return;

        if (!hasSpawned)
        {
            pendingSelectionIndex = index;
            return;
        }
            
        SelectItem(index, invokeEvent);
    }
}
