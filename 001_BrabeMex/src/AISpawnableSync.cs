/*
 * Keeps an AI agent's avatar preset, voice and persona in step with the settings applied in a
 * user-facing options panel and with values streamed between peers of a selection bubble. Applied
 * settings and incoming stream data both land in the three synced fields and then go through
 * ApplyValuesToAgent, which loads only what differs from the agent's current state while a loading
 * screen is shown. A timer is paused and reset while any dropdown is open, edits are unsubmitted
 * or a load is running, and resumed otherwise. Each of these state changes ends by re-evaluating
 * the timer through UpdateTimerState.
 */
using System;
using CreatorSpace;
using CreatorSpace.Tools;
using Pelvotia;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;
using BRATAREL;
using BrabeMex.Misc;
using BrabeMex.Networking;
using BrabeMex.Outreach;
using BrabeMex.Startup;
using BrabeMex.UI;
using BrabeMex.UI.Nodes;
using SELSABEX.Subtitles;


public class AISpawnableSync : MonoBehaviour, SelectionBubble.IPeer
{
    [Header("References")]
    [SerializeField] private BRATAREL.Agent agent;
    [SerializeField] private CspaceEnableOnGrab timerController;
    [SerializeField] private UserFacingAiOptions userFacingOptions;
    [SerializeField] private GameObject loadingScreen;
    
    /// <summary>
    /// Last values received from the options panel or the stream; ApplyValuesToAgent compares them
    /// against the agent and StreamWrite sends them.
    /// </summary>
    private AvatarVariantNames syncedAvatar;
    private string syncedVoice;
    private string syncedPersonaId;
    
    /// <summary>
    /// Each dropdown has its own flag, so the timer stays paused until all three are closed.
    /// </summary>
    private bool avatarDropdownOpen;
    private bool voiceDropdownOpen;
    private bool personaDropdownOpen;
    /// <summary>
    /// True from the start of an agent load until it finishes; it stops a second ApplyValuesToAgent
    /// from starting and keeps the timer paused.
    /// </summary>
    private bool isLoading;
    
    private SelectionBubble.IPeer peer;

    void Start()
    {
        // Registration waits until the bubble for this object is ready; peer is this instance
        // typed as the interface, and RegisterPeer is called through it.
        SelectionBubble.OnBubbleReady(gameObject, bubble =>
        {
            peer = this;
            peer.RegisterPeer();
        });

        // Subscribe to user options events
        if (userFacingOptions != null)
        {
            userFacingOptions.OnSettingsApplied += OnSettingsApplied;
            
            // Subscribe to dropdown events
            if (userFacingOptions.avatarDropdown != null)
            {
                // Each lambda passes the dropdown itself so OnDropdownOpened and OnDropdownClosed
                // can tell which flag to change by comparing references.
                userFacingOptions.avatarDropdown.OnDropdownOpened.AddListener(() => OnDropdownOpened(userFacingOptions.avatarDropdown));
                userFacingOptions.avatarDropdown.OnDropdownClosed.AddListener(() => OnDropdownClosed(userFacingOptions.avatarDropdown));
            }
            
            if (userFacingOptions.voiceDropdown != null)
            {
                userFacingOptions.voiceDropdown.OnDropdownOpened.AddListener(() => OnDropdownOpened(userFacingOptions.voiceDropdown));
                userFacingOptions.voiceDropdown.OnDropdownClosed.AddListener(() => OnDropdownClosed(userFacingOptions.voiceDropdown));
            }
            
            if (userFacingOptions.personaDropdown != null)
            {
                userFacingOptions.personaDropdown.OnDropdownOpened.AddListener(() => OnDropdownOpened(userFacingOptions.personaDropdown));
                userFacingOptions.personaDropdown.OnDropdownClosed.AddListener(() => OnDropdownClosed(userFacingOptions.personaDropdown));
            }
            
            // Subscribe to selection change events
            if (userFacingOptions.avatarDropdown != null)
            {
                // A selection change can create or clear unsubmitted changes, so the timer state
                // is recomputed; the selected value itself is ignored.
                userFacingOptions.avatarDropdown.OnSelectionChanged.AddListener((_) => UpdateTimerState());
            }
            
            if (userFacingOptions.voiceDropdown != null)
            {
                userFacingOptions.voiceDropdown.OnSelectionChanged.AddListener((_) => UpdateTimerState());
            }
            
            if (userFacingOptions.personaDropdown != null)
            {
                userFacingOptions.personaDropdown.OnSelectionChanged.AddListener((_) => UpdateTimerState());
            }
        }
        
        // Sets the initial timer state; with no options panel or timer controller,
        // UpdateTimerState returns at once.
        UpdateTimerState();
    }

    public void RegisterMessages() { }

    void OnDropdownOpened(VXRLDropdown dropdown)
    {
        // Matched by reference; a dropdown that is none of the three changes no flag but still
        // triggers a timer update.
        if (dropdown == userFacingOptions.avatarDropdown)
            avatarDropdownOpen = true;
        else if (dropdown == userFacingOptions.voiceDropdown)
            voiceDropdownOpen = true;
        else if (dropdown == userFacingOptions.personaDropdown)
            personaDropdownOpen = true;
            
        UpdateTimerState();
    }

    void OnDropdownClosed(VXRLDropdown dropdown)
    {
        if (dropdown == userFacingOptions.avatarDropdown)
            avatarDropdownOpen = false;
        else if (dropdown == userFacingOptions.voiceDropdown)
            voiceDropdownOpen = false;
        else if (dropdown == userFacingOptions.personaDropdown)
            personaDropdownOpen = false;
            
        UpdateTimerState();
    }

    void UpdateTimerState()
    {
        if (timerController == null || userFacingOptions == null)
            return;

        // For example, with every dropdown closed and nothing unsubmitted, a running load alone
        // still keeps the timer paused.
        bool shouldPauseTimer = avatarDropdownOpen || voiceDropdownOpen || personaDropdownOpen || 
                               userFacingOptions.HasUnsubmittedChanges() || isLoading;

        if (shouldPauseTimer)
        {
            // The timer is reset as well as paused, and this happens each time UpdateTimerState
            // runs while a pause condition holds.
            timerController.PauseTimer();
            timerController.ResetTimer();
        }
        else
        {
            timerController.ResumeTimer();
        }
    }

    void OnSettingsApplied(AvatarVariantNames avatar, string voice, string personaId)
    {
        // Stored before the load starts, so StreamWrite sends the new values to peers even while
        // the load is still running.
        syncedAvatar = avatar;
        syncedVoice = voice;
        syncedPersonaId = personaId;
        
        ApplyValuesToAgent();
        UpdateTimerState();
    }

    async void ApplyValuesToAgent()
    {
        // A call that arrives mid-load returns without applying; the synced fields already hold
        // the newer values, but they are applied only on a later call.
        if (isLoading) return;
        
        // Bit mask of what differs: 0b001 avatar (checked only when the agent uses an avatar
        // preset), 0b010 voice, 0b100 persona. For example, a new voice and persona with the same
        // avatar gives 0b110, so the avatar load is skipped.
        int changes = 0;
        
        if (agent.useAvatarPreset && agent.avatarPresetId != syncedAvatar)
            changes |= 0b001;
        if (agent.voice != syncedVoice)
            changes |= 0b010;
        if (agent.GetPersonaId() != syncedPersonaId)
            changes |= 0b100;

        // Nothing differs, so there is no loading screen and no timer change.
        if (changes == 0) return;

        // Set before the first await, so calls made during the load return at the guard above.
        isLoading = true;
        loadingScreen.SetActive(true);
        UpdateTimerState();
        
        if ((changes & 0b001) != 0)
        {
            // The preset id is written to the agent first, and the avatar load is awaited before
            // the voice and persona steps run.
            AvatarLoader l = new AvatarLoader();
            agent.avatarPresetId = syncedAvatar;
            await l.LoadAvatar(agent, agent.avatarPresetId);
        }
        
        if ((changes & 0b010) != 0)
        {
            agent.voice = syncedVoice;
        }
        
        if ((changes & 0b100) != 0)
        {
            agent.personaId = syncedPersonaId;
            // The persona is loaded by id before its instructions are copied into
            // voiceInstructions, so the copy must come after the awaited load.
            await agent.LoadPersonaFromNexus(agent.personaId);
            agent.voiceInstructions = agent.instructions;
        }

        // Runs after every applied change and gives the agent a fixed name.
        agent.Name = "AI Spawnable";
        loadingScreen.SetActive(false);
        // Cleared before UpdateTimerState so the timer can resume if no other condition holds it.
        isLoading = false;
        UpdateTimerState();
    }

    /// <summary>
    /// Sends the avatar as its int value and both strings through ApplyXor(90), in the order
    /// StreamRead reads them back.
    /// </summary>
    public object[] StreamWrite()
    {
        return new object[]
        {
            (int)syncedAvatar,
            syncedVoice.ApplyXor(90),
            syncedPersonaId.ApplyXor(90)
        };
    }

    public void StreamRead(object[] data)
    {
        // Each index is read only if present, so a shorter array updates just the leading values;
        // the casts expect the types StreamWrite writes.
        if (data == null || data.Length == 0) return;

        if (data.Length > 0) syncedAvatar = (AvatarVariantNames)(int)data[0];
        if (data.Length > 1) syncedVoice = ((string)data[1]).ApplyXor(90);
        if (data.Length > 2) syncedPersonaId = ((string)data[2]).ApplyXor(90);

        // Unlike OnSettingsApplied, this path does not call UpdateTimerState directly;
        // ApplyValuesToAgent calls it only when it finds a change to load.
        ApplyValuesToAgent();
    }
}
