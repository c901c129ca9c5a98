/*
 * Lets a user pick an avatar, a voice and a persona from three dropdowns, and commits the choice
 * only when apply is pressed. The inspector option lists feed the dropdowns by position, so
 * dropdown index i maps to option i. Two sets of values are kept. The current values hold what was
 * last applied and are exposed by the getters and by OnSettingsApplied. The stored values are the
 * baseline that HasChanges compares the live dropdown selections against. Dropdown changes, store,
 * reset and apply each re-evaluate that comparison, so the select button is enabled only while a
 * selection differs from the baseline.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// MonoBehaviour that allows users to configure their AI assistant settings via dropdowns.
/// Handles VXRLDropdown integration, store settings, select button state management, and apply functionality.
/// Works independently - returns avatar variant, voice, and persona ID via events/getters.
/// </summary>
public class UserFacingAiOptions : MonoBehaviour
{
    [Header("Dropdown References")]
    public VXRLDropdown avatarDropdown;
    public VXRLDropdown voiceDropdown;
    public VXRLDropdown personaDropdown;

    [Header("UI References")]
    [SerializeField] private Button selectButton;
    
    /// <summary>
    /// Each list's order must match the order of items in its dropdown, because indexes are used
    /// directly in both directions.
    /// </summary>
    [SerializeField] private List<AvatarDropdownOption> avatarOptions = new List<AvatarDropdownOption>();
    [SerializeField] private List<VoiceDropdownOption> voiceOptions = new List<VoiceDropdownOption>();
    [SerializeField] private List<PersonaDropdownOption> personaOptions = new List<PersonaDropdownOption>();

    [Header("Events")]
    public System.Action<AvatarVariantNames, string, string> OnSettingsApplied;

    [Header("Current Settings (Applied)")]
    [SerializeField] private AvatarVariantNames currentAvatar;
    [SerializeField] private string currentVoice;
    [SerializeField] private string currentPersonaId;

    // Stored settings (for comparison and reset)
    private AvatarVariantNames storedAvatar;
    private string storedVoice;
    private string storedPersonaId;

    private void Start()
    {
        // Use inspector-configured options
        PopulateDropdowns();
        SubscribeToDropdownEvents();
        UpdateSelectButtonInteractability();
    }

    private void PopulateDropdowns()
    {
        // An empty option list leaves that dropdown's items as they were, and a null dropdown is
        // skipped.
        if (avatarDropdown != null && avatarOptions.Count > 0)
        {
            var avatarItems = new List<string>();
            foreach (var option in avatarOptions)
            {
                avatarItems.Add(option.displayName);
            }
            avatarDropdown.SetItems(avatarItems);
        }

        if (voiceDropdown != null && voiceOptions.Count > 0)
        {
            var voiceItems = new List<string>();
            foreach (var option in voiceOptions)
            {
                voiceItems.Add(option.displayName);
            }
            voiceDropdown.SetItems(voiceItems);
        }

        if (personaDropdown != null && personaOptions.Count > 0)
        {
            var personaItems = new List<string>();
            foreach (var option in personaOptions)
            {
                personaItems.Add(option.displayName);
            }
            personaDropdown.SetItems(personaItems);
        }
    }

    /// <summary>
    /// Stores the current applied settings as the stored settings (for comparison and reset).
    /// Also sets dropdowns to show these stored settings.
    /// </summary>
    public void StoreCurrentSettings()
    {
        // Makes the applied values the new baseline, so the select button disables until the user
        // picks something else.
        storedAvatar = currentAvatar;
        storedVoice = currentVoice;
        storedPersonaId = currentPersonaId;
        SetDropdownsToCurrentSettings();
        UpdateSelectButtonInteractability();
    }

    /// <summary>
    /// Resets dropdowns to stored settings and updates select button state.
    /// </summary>
    public void ResetToStoredSettings()
    {
        // Apply and store both leave the current values equal to the stored ones, so this mostly
        // returns the dropdowns to the baseline selection.
        currentAvatar = storedAvatar;
        currentVoice = storedVoice;
        currentPersonaId = storedPersonaId;
        SetDropdownsToCurrentSettings();
        UpdateSelectButtonInteractability();
    }

    private void SetDropdownsToCurrentSettings()
    {
        if (avatarDropdown != null)
        {
            // A value with no matching option returns -1, which leaves that dropdown's selection
            // untouched.
            int avatarIndex = FindAvatarIndex(currentAvatar);
            if (avatarIndex >= 0)
            {
                avatarDropdown.SetSelectedIndex(avatarIndex, false);
            }
        }

        if (voiceDropdown != null)
        {
            int voiceIndex = FindVoiceIndex(currentVoice);
            if (voiceIndex >= 0)
            {
                voiceDropdown.SetSelectedIndex(voiceIndex, false);
            }
        }

        if (personaDropdown != null)
        {
            int personaIndex = FindPersonaIndex(currentPersonaId);
            if (personaIndex >= 0)
            {
                personaDropdown.SetSelectedIndex(personaIndex, false);
            }
        }
        
        UpdateSelectButtonInteractability();
    }

    private void SubscribeToDropdownEvents()
    {
        if (avatarDropdown != null)
        {
            avatarDropdown.OnSelectionChanged.AddListener(OnDropdownChanged);
        }
        if (voiceDropdown != null)
        {
            voiceDropdown.OnSelectionChanged.AddListener(OnDropdownChanged);
        }
        if (personaDropdown != null)
        {
            personaDropdown.OnSelectionChanged.AddListener(OnPersonaChanged);
        }
    }

    private void OnDropdownChanged(int index)
    {
        UpdateSelectButtonInteractability();
    }

    private void OnPersonaChanged(int index)
    {
        UpdateSelectButtonInteractability();
    }

    /// <summary>
    /// Returns true if dropdown selections differ from stored settings.
    /// </summary>
    public bool HasUnsubmittedChanges()
    {
        return HasChanges();
    }

    /// <summary>
    /// Checks if current dropdown selections differ from stored settings.
    /// </summary>
    private bool HasChanges()
    {
        // Returns true at the first field that differs. A null dropdown or an out-of-range index
        // counts as unchanged for that field. For example, voice index 2 with three voice options
        // compares voiceOptions[2].voiceValue with storedVoice.
        int selectedAvatarIndex = avatarDropdown != null ? avatarDropdown.SelectedIndex : -1;
        if (selectedAvatarIndex >= 0 && selectedAvatarIndex < avatarOptions.Count)
        {
            if (avatarOptions[selectedAvatarIndex].avatarVariant != storedAvatar)
            {
                return true;
            }
        }

        int selectedVoiceIndex = voiceDropdown != null ? voiceDropdown.SelectedIndex : -1;
        if (selectedVoiceIndex >= 0 && selectedVoiceIndex < voiceOptions.Count)
        {
            if (voiceOptions[selectedVoiceIndex].voiceValue != storedVoice)
            {
                return true;
            }
        }

        int selectedPersonaIndex = personaDropdown != null ? personaDropdown.SelectedIndex : -1;
        if (selectedPersonaIndex >= 0 && selectedPersonaIndex < personaOptions.Count)
        {
            if (personaOptions[selectedPersonaIndex].personaId != storedPersonaId)
            {
                return true;
            }
        }

        return false;
    }

    private void UpdateSelectButtonInteractability()
    {
        if (selectButton != null)
        {
            selectButton.interactable = HasChanges();
        }
    }

    /// <summary>
    /// Applies the currently selected dropdown settings as the current active settings.
    /// Updates stored settings and calls OnSettingsApplied event.
    /// </summary>
    public void ApplySelectedSettings()
    {
        // A field whose dropdown is missing or out of range keeps its previous current value, so
        // the event can carry a mix of new and old values.
        int selectedAvatarIndex = avatarDropdown != null ? avatarDropdown.SelectedIndex : -1;
        int selectedVoiceIndex = voiceDropdown != null ? voiceDropdown.SelectedIndex : -1;
        int selectedPersonaIndex = personaDropdown != null ? personaDropdown.SelectedIndex : -1;

        if (selectedAvatarIndex >= 0 && selectedAvatarIndex < avatarOptions.Count)
        {
            currentAvatar = avatarOptions[selectedAvatarIndex].avatarVariant;
        }

        if (selectedVoiceIndex >= 0 && selectedVoiceIndex < voiceOptions.Count)
        {
            currentVoice = voiceOptions[selectedVoiceIndex].voiceValue;
        }

        if (selectedPersonaIndex >= 0 && selectedPersonaIndex < personaOptions.Count)
        {
            currentPersonaId = personaOptions[selectedPersonaIndex].personaId;
        }

        // Moving the baseline here makes HasChanges false right after applying, which disables the
        // select button.
        storedAvatar = currentAvatar;
        storedVoice = currentVoice;
        storedPersonaId = currentPersonaId;

        // Invoked after the baseline update, so a handler that calls HasUnsubmittedChanges here
        // sees false.
        OnSettingsApplied?.Invoke(currentAvatar, currentVoice, currentPersonaId);

        UpdateSelectButtonInteractability();
    }

    private int FindAvatarIndex(AvatarVariantNames avatar)
    {
        // Returns the first matching option, as do the two finders below, so duplicate values
        // resolve to the earliest index; -1 means there is no match.
        for (int i = 0; i < avatarOptions.Count; i++)
        {
            if (avatarOptions[i].avatarVariant == avatar)
            {
                return i;
            }
        }
        return -1;
    }

    private int FindVoiceIndex(string voice)
    {
        for (int i = 0; i < voiceOptions.Count; i++)
        {
            if (voiceOptions[i].voiceValue == voice)
            {
                return i;
            }
        }
        return -1;
    }

    private int FindPersonaIndex(string personaId)
    {
        for (int i = 0; i < personaOptions.Count; i++)
        {
            if (personaOptions[i].personaId == personaId)
            {
                return i;
            }
        }
        return -1;
    }

    public AvatarVariantNames GetCurrentAvatar()
    {
        return currentAvatar;
    }

    public string GetCurrentVoice()
    {
        return currentVoice;
    }

    public string GetCurrentPersonaId()
    {
        return currentPersonaId;
    }

    [System.Serializable]
    public struct AvatarDropdownOption
    {
        public string displayName;
        public AvatarVariantNames avatarVariant;
    }

    [System.Serializable]
    public struct PersonaDropdownOption
    {
        public string displayName;
        public string personaId;
    }

    [System.Serializable]
    public struct VoiceDropdownOption
    {
        public string displayName;
        public string voiceValue;
    }
}
