/*
 * Loads, edits, saves and displays a player's UMA avatar. Recipes are stored as base64-encoded
 * UTF-8 JSON, either in the account key-value store or in PlayerPrefs, and the avatar is switched
 * between full-body and half-body wardrobe collections and IK setups. Two avatars are involved:
 * previewAvatar is the one edited in the customizer, and umaAvatar is the live avatar taken from
 * avatarController in Start. Most multi-step work is chained through one-shot UMA
 * CharacterCreated/CharacterUpdated listeners that remove themselves before acting. Each step
 * therefore runs after the previous rebuild has finished. Shared state is kept in fullRecipeJSON,
 * race, _isHalfbody, _isSitting, usingRandom and the sleeve-roll caches, and LoadAvatar calls
 * Start first so umaAvatar is current before anything uses it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UMA;
using UMA.CharacterSystem;
using UMA.Examples;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.TextCore;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine.Android;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using BrabeMex.Startup;
using Newtonsoft.Json.Linq;
using System.Collections;
using NaughtyAttributes;
using Unity.VisualScripting;
using static AvatarConstants;
using System.Buffers.Text;
using System.Runtime.CompilerServices;
using Photon.VoiceBackup;
using System.Security.Cryptography;

/// <summary>
/// Receives room and app callbacks through its base class. It reacts to player joins and leaves by
/// re-evaluating half-body mode, and to avatar updates by reapplying the account's stored
/// customization.
/// </summary>
public class AvatarCustomizeController : VXRLCallbacksPun
{
    /// <summary>
    /// Selects between two behaviours. When true, ApplyNewCustomizations applies the recipe at once
    /// and switches half-body immediately, CheckIfHalfBody exits without doing anything, and
    /// ApplyHalfBodySwitch also writes netPlayerLOD.MinIKLOD. When false, the recipe is applied on
    /// the next umaAvatar update through ApplyDnaListener.
    /// </summary>
    public bool isNetworkCustomizer;

    /// <summary>
    /// Shown in the inspector only when isNetworkCustomizer is set, and only read under that flag.
    /// </summary>
    [ShowIf("isNetworkCustomizer")]
    [SerializeField]
    private NetworkPlayerLOD netPlayerLOD;

    [SerializeField]
    private AvatarVRIKController avatarVRIKController;

    public DynamicCharacterAvatar previewAvatar;
    /// <summary>
    /// Overwritten in Start with avatarController.umaAvatar, so any value assigned in the inspector
    /// is replaced once Start runs.
    /// </summary>
    public DynamicCharacterAvatar umaAvatar;
    public BaseAvatarController avatarController;
    /// <summary>
    /// Value written by ResetDNAProperty; for example, the preview's Height is reset to 0.5 after
    /// each LoadAvatar preview build.
    /// </summary>
    [SerializeField] private float defaultDnaValue = 0.5f;
    [SerializeField] public string forceCustomizationJSON = "";
    /// <summary>
    /// Looked up by LoadAvatar in avatarPresetDictionary for whole-recipe presets.
    /// ApplyJsonSettings also checks it with IsForcedWardrobeCollectionPreset for presets that are
    /// applied as a wardrobe collection after the base recipe.
    /// </summary>
    [SerializeField] public string forceCustomizationKey = "";
    
    private NetworkPlayer netPlayer;
    /// <summary>
    /// Filled only by OnUpdated after the preview has been built with the listener from
    /// SetOnUpdatedListener; SetDNA indexes it directly.
    /// </summary>
    private Dictionary<string, DnaSetter> dna;
    private BlendShapeSpeak blendSpeak;
    private EyeBlink_v2 eyeBlink;
    public Race race = Race.Female;
    private string maleRaceName = AvatarConstants.maleRaceName;
    private string femaleRaceName = AvatarConstants.femaleRaceName;
    /// <summary>
    /// Changed only by ApplyHalfBodySwitch; compared against the computed room state so a switch is
    /// performed only when the mode actually changes.
    /// </summary>
    public bool _isHalfbody { get; private set; }
    public bool _isSitting { get; private set; }
    public bool IsFullbody { get { return !_isHalfbody; } }
    /// <summary>
    /// Current recipe JSON for this player. It is written by LoadAvatar, SaveAvatar,
    /// ApplyNewCustomizations, ForcedJSONCustomization and the network send path, and is returned
    /// by GetCustomizationJson while the avatar has no race data.
    /// </summary>
    public string fullRecipeJSON;
    public string previewAvatarRecipeJSON;
    /// <summary>
    /// Set to true when ApplyNewCustomizations reaches its end or a forced JSON preset is loaded;
    /// the network path that finds no half-body change returns before setting it.
    /// </summary>
    public bool InitialApply = false;

    HashSet<Texture2D> currentlyUsedTextures = new HashSet<Texture2D>();

    public AvatarConstants.ItemCompatibility itemCompatibility;
    [SerializeField] private GameObject firstTimeAvatar;

    public bool fixedRandomizeIssue = true;

    [SerializeField] private AutohandVRIKInitializer autohandVRIKInitializer;

    /// <summary>
    /// Reads both remote limits. The defaults 0 and -1 act as "not set" markers that MaxFullBody
    /// skips over, and Start calls this method so the values exist before the first half-body
    /// check.
    /// </summary>
    public override void OnRemoteSettingsReceived()
    {
        remoteSettingMaxFullBody = NexusRemoteSettings.GetSetting("vxrl.uma.maxfullbody", 0);
        remoteSettingDevMaxFullBody = NexusRemoteSettings.GetSetting("vxrl.uma.maxfullbody.dev", -1);
    }

    /// <summary>
    /// Side whose sleeve-roll DNA was last pushed to 1. SetSleeveRollDNA compares it with the newly
    /// chosen side to avoid reapplying DNA when nothing changed.
    /// </summary>
    private string cachedSleeveRollSide = "SleeveRoll_L";
    private int remoteSettingDevMaxFullBody = -1;

    #region MaxFullBody

    /// <summary>
    /// Player count above which avatars switch to half body. The priority order is the current
    /// module's value when its flag is set, then, in a "-dev" build or dev room, the dev remote
    /// setting unless it is -1, then the general remote setting unless it is 0, then the constant
    /// fallback. For example, in a dev build with dev setting -1 and remote setting 8, the result
    /// is 8. Each branch also records its result in lastCachedMaxFullBody.
    /// </summary>
    private int MaxFullBody
    {
        get {
            if (VXRLDownloadState.Instance &&
                VXRLDownloadState.Instance.CurrentModule != null &&
                VXRLDownloadState.Instance.CurrentModule.MaxFullBody.flag)
            {
                lastCachedMaxFullBody = VXRLDownloadState.Instance.CurrentModule.MaxFullBody.value;
                return VXRLDownloadState.Instance.CurrentModule.MaxFullBody.value;
            }
            else if (Application.version.Contains("-dev") ||
                VXRLJoinState.Instance.GetCurrentState == VXRLJoinState.States.InDevRoom) {
                
                if (remoteSettingDevMaxFullBody != -1) {
                    lastCachedMaxFullBody = remoteSettingDevMaxFullBody;
                    return remoteSettingDevMaxFullBody;
                }
            }
            if (remoteSettingMaxFullBody != 0) {
                lastCachedMaxFullBody = remoteSettingMaxFullBody;
                return remoteSettingMaxFullBody;
            }
            lastCachedMaxFullBody = AvatarConstants.maxFullBodyFallback;
            return AvatarConstants.maxFullBodyFallback;

        }
    }

    /// <summary>
    /// Static, so it holds whichever value any instance computed last.
    /// </summary>
    public static int lastCachedMaxFullBody = 0;

    private int remoteSettingMaxFullBody = 0;
    #endregion
    /// <summary>
    /// Polled once per frame. It retries an IK swap that ApplyIKSwap deferred while umaAvatar was
    /// null, and services inspector toggles; each toggle is cleared after one use so the action
    /// runs once per tick of the checkbox.
    /// </summary>
    private void Update()
    {
        if (applyDelayedIKSwap && umaAvatar != null) {
            applyDelayedIKSwap = false;
            ApplyIKSwap();
        }

        // Dev controls
        if (getRecipe) { fullRecipeJSON = umaAvatar.GetCurrentRecipe(false); getRecipe = false; }

        if (applyRecipe) { umaAvatar.LoadFromRecipeString(fullRecipeJSON); applyRecipe = false; }

        if (loadSpaceSuit)
        {
            loadSpaceSuit = false;
            ForcedJSONCustomization(AvatarConstants.spaceSuitJSON);
        }
        if (loadCollection)
        {
            umaAvatar.LoadWardrobeCollection("PPE Suit Female Collection");
            // Marks the UMA data dirty after loading the collection so the wardrobe change is
            // rebuilt.
            umaAvatar.umaData.Dirty(false, true, true);
            loadCollection = false;
        }
        if (setWatch)
        {
            SetDirectWardrobeRecipe("Watch", AvatarConstants.maleWatchDefaultRecipe);
            setWatch = false;
        }
    }

    /// <summary>
    /// Copies the live avatar reference and pulls remote settings. LoadAvatar calls this again so a
    /// replaced avatar or changed settings are picked up before loading.
    /// </summary>
    private void Start() {
        umaAvatar = avatarController.umaAvatar;
        OnRemoteSettingsReceived();
    }

    /// <summary>
    /// Calls the base first, then drops the OnUpdated listener added by SetOnUpdatedListener so the
    /// disabled component no longer refreshes dna.
    /// </summary>
    public override void OnDisable() {
        base.OnDisable();
        if (previewAvatar != null) { previewAvatar.CharacterUpdated.RemoveListener(OnUpdated); }
    }

    #region IndividualValueSetting
    /// <summary>
    /// Targets the preview. Passing delayedRebuild true lets a caller set several colors and then
    /// build once.
    /// </summary>
    public void SetSlotColor(string sharedColorName, Color color, bool delayedRebuild) {
        previewAvatar.SetColor(sharedColorName, color);
        if (!delayedRebuild) { previewAvatar.BuildCharacter(); }
    }

    /// <summary>
    /// Rebuilds the preview on every call whatever delayedRebuild is. Needs dna to have been filled
    /// by OnUpdated, and the dictionary indexer throws KeyNotFoundException for a name not present.
    /// </summary>
    public void SetDNA(string dnaType, float value, bool delayedRebuild) {
        dna[dnaType].Set(value);
        previewAvatar.BuildCharacter();
    }

    // DIRECT = For applying changes to the preview avatar in real time
    public void SetDNADirect(string dnaType, float value, bool forceUpdate = true)
    {
        // Acts on the live avatar's DNA. An unknown dnaType is ignored silently, but the
        // ForceUpdate below still runs when forceUpdate is true.
        DnaSetter getDna;

        if (umaAvatar.GetDNA().TryGetValue(dnaType, out getDna))
        {
            getDna.Set(value);
        }

        if (forceUpdate)
        {
            umaAvatar.ForceUpdate(true, false, false);
        }

    }

    /// <summary>
    /// Sets one DNA entry back to defaultDnaValue. A null avatar is a no-op, and a missing entry
    /// still triggers ForceUpdate.
    /// </summary>
    private void ResetDNAProperty(DynamicCharacterAvatar avatar, string dnaType)
{
    if (avatar == null)
    {
        return;
    }

    DnaSetter getDna;
    if (avatar.GetDNA().TryGetValue(dnaType, out getDna))
    {
        getDna.Set(defaultDnaValue);
    }

    avatar.ForceUpdate(true, false, false);
}

    // For Male exclusive items mostly
    //This is only called when first uploading the wardrobe item for applying customizations to your preview customizer
    public void SetWardrobeItem(string slot, string itemRecipeName, ItemCompatibility compatibility, bool delayedRebuild)
    {
        // Clearing first means "None" leaves the slot empty, and any other name replaces whatever
        // was there.
        previewAvatar.ClearSlot(slot);

        // Remembered for GetItemCompatibility.
        itemCompatibility = compatibility;

        if (itemRecipeName != "None")
        {
            previewAvatar.SetSlot(slot, itemRecipeName);
        }

        if (!delayedRebuild)
        {
            previewAvatar.BuildCharacter();
        }
    }

    //Only use for female exclusive wardrobe items mostly
    public void SetDirectWardrobeRecipe(string slot, string recipeName, bool forceRebuild = false)
    {

        umaAvatar.ClearSlot(slot);

        if (recipeName != "None")
        {
            umaAvatar.SetSlot(slot, recipeName);
        }

        // Watch slots always get a full BuildCharacter(true). Other slots are only marked dirty
        // unless forceRebuild is passed.
        if (slot == "Watch" || slot == "Watch_Half" || forceRebuild)
        {
            umaAvatar.BuildCharacter(true);
        }
        else
        {
            umaAvatar.umaData.Dirty(false, true, false);
        }
    }

    //Used for female exclusive collections mostly
    public void SetDirectWardrobeCollection(string collection)
    {
        umaAvatar.LoadWardrobeCollection(collection);
        umaAvatar.umaData.Dirty(false, true, false);
    }

    public void UnsetDirectWardrobeCollection(string collection)
    {
        umaAvatar.UnloadWardrobeCollection(collection);
        umaAvatar.umaData.Dirty(false, true, false);
    }

    //Used for female exclusive collections mostly
    public void SetDirectWardrobeCollectionHeavy(bool isBecomingHalfbody, string collection)
    {
        umaAvatar.LoadWardrobeCollection(collection);
        ResetAllBlendshapesToZero();
        SetProperWatchHandForHalfbodySwitching(isBecomingHalfbody);
    }

    public void UnsetDirectWardrobeCollectionHeavy(bool isBecomingHalfbody, string collection)
    {
        umaAvatar.UnloadWardrobeCollection(collection);
        // Also clears the half-body watch slot so it does not remain once the full-body collection
        // is removed.
        umaAvatar.ClearSlot("Watch_Half");
        ResetAllBlendshapesToZero();
        SetProperWatchHandForHalfbodySwitching(isBecomingHalfbody);
    }

    /// <summary>
    /// Picks Watch_Half or Watch for the target mode and puts it on the non-primary hand, since
    /// SetHandedSlot is called with setToPrimaryHand false.
    /// </summary>
    private void SetProperWatchHandForHalfbodySwitching(bool isBecomingHalfbody)
    {
        string watchType = "";
        if (isBecomingHalfbody) { watchType = "Watch_Half"; }
        else { watchType = "Watch"; }

        SetHandedSlot(watchType, false);
    }

    /// <summary>
    /// Inspector button that applies the race's half-body collection. If the key is missing,
    /// TryGetValue leaves collection null.
    /// </summary>
    [Button]
    private void TestSetHalf()
    {
        string halfBodyKey = "";
        if (race == Race.Male) { halfBodyKey = "half_male"; }
        else { halfBodyKey = "half_female"; }

        string collection = "";
        avatarPresetCollections.TryGetValue(halfBodyKey, out collection);
        SetDirectWardrobeCollection(collection);
    }

    [Button]
    private void TestUnsetHalf()
    {
        string halfBodyKey = "";
        if (race == Race.Male) { halfBodyKey = "half_male"; }
        else { halfBodyKey = "half_female"; }

        string collection = "";
        avatarPresetCollections.TryGetValue(halfBodyKey, out collection);
        UnsetDirectWardrobeCollection(collection);
    }

    public void SetDirectSharedColor(string sharedColorName, Color color)
    {
        umaAvatar.SetColor(sharedColorName, color);
        umaAvatar.umaData.Dirty(false, true, false);
        ApplyCurrentCustomizationOverNetwork();
    }

    //ENTIRE AVATAR
    public void ChangeRace(string raceName)
    {
        // necessary because male wardrobe items will only work if race is set to male
        // if this isn't properly set, the wardrobe slots 'Watch' and 'Ring_L' 
        // will not show up even if they're set
        previewAvatar.ChangeRace(raceName);
    }

    public void ChangeRacePrefab(string prefabName)
    {
        race = AvatarConstants.GetRaceByPrefabName(prefabName);
        avatarController.ChangeAvatar(prefabName);
    }

    public void ChangeAvatar(string raceName, DynamicCharacterAvatar umaAvatar, GameObject UMARoot, bool applyDNA)
    {
        if (umaAvatar.activeRace.name == raceName)
        {
            return;
        }

        umaAvatar.rebuildSkeleton = false;
        umaAvatar.ChangeRace(raceName, true);

        if (applyDNA)
        {
            umaAvatar.CharacterUpdated.AddListener(ApplyDnaListener);
        }

    }

    /// <summary>
    /// Unloads the race's half-body collection and zeroes blend shapes before loading the recipe,
    /// so the recipe lands on a full-body base.
    /// </summary>
    public void ApplyJSONCustomizationsDirectToAvatar(string json)
    {
        string halfBodyKey = "";
        if (race == Race.Male) { halfBodyKey = "half_male"; }
        else { halfBodyKey = "half_female"; }

        string collection = "";
        avatarPresetCollections.TryGetValue(halfBodyKey, out collection);

        ResetAllBlendshapesToZero();
        umaAvatar.UnloadWardrobeCollection(collection);
        umaAvatar.LoadFromRecipeString(json);
    }

    public void ApplyJSONCustomizationsToPreviewAvatar(string json)
    {
        previewAvatar.LoadFromRecipeString(json);
    }

    /// <summary>
    /// Does nothing when VXRLMenu.MiniMenu is null or false; otherwise sends the recipe once a
    /// network player is linked.
    /// </summary>
    public void ApplyCurrentCustomizationOverNetwork() {

        //Quit if in editor customizer
        if (!VXRLMenu.MiniMenu) return;

        StartCoroutine(WaitForNetworkPlayerAndApply());
    }

    /// <summary>
    /// Polls once per frame, with no timeout, until the chain LocalAvatarController →
    /// linkedNetworkPlayer → networkPlayer resolves. It then sends the current recipe as base64 of
    /// its UTF-8 bytes.
    /// </summary>
    private IEnumerator WaitForNetworkPlayerAndApply() {
        while (!netPlayer) {
            LocalAvatarController client = GetComponent<LocalAvatarController>();
            NetworkAvatarController linkedAvatar = client ? client.linkedNetworkPlayer : null;
            netPlayer = linkedAvatar ? linkedAvatar.networkPlayer : null;
            yield return null;
        }

        // Read after the wait, so any changes made while waiting are included.
        fullRecipeJSON = GetCustomizationJson();
        string base64Customization = Convert.ToBase64String(Encoding.UTF8.GetBytes(fullRecipeJSON));

        netPlayer.ApplyCustomizationsTelegram(base64Customization);
    }

    #endregion


    /// <summary>
    /// Copies the preview's Height into the live avatar and keeps the live avatar's old value, so
    /// the recipe read from the live avatar carries the preview's height. Loading that recipe into
    /// the preview then causes no visible height change. Finally the live avatar's height is
    /// restored and race is taken from its active race.
    /// </summary>
    public void RevertCustomizations() {
        float tempHeight = CopyHeightToAvatar(previewAvatar, umaAvatar);

        string customizations = umaAvatar.GetCurrentRecipe();

        previewAvatar.ClearSlots();
        previewAvatar.LoadFromRecipeString(customizations, false);
        ResetAvatarHeightDNA(umaAvatar, tempHeight);

        race = AvatarConstants.GetRaceEnumFromRaceString(umaAvatar.activeRace.name);
	}

    /// <summary>
    /// Does nothing without avatarController or umaAvatar. Falls back to defaultRecipeJSON when the
    /// account instance is missing or json is empty.
    /// </summary>
    public void ApplyNewCustomizations(string json) {

        if (!avatarController || !umaAvatar) {
            return;
        }

        fullRecipeJSON = BrabeMex.Startup.VXRAccount.Instance != null && !string.IsNullOrEmpty(json) ? json : defaultRecipeJSON;

        if (!isNetworkCustomizer) {
            // Local path: the recipe is applied by ApplyDnaListener on the live avatar's next
            // update.
            avatarController.umaAvatar.CharacterUpdated.AddListener(ApplyDnaListener);
        }
        else
        {
            this.ApplyJSONCustomizationsDirectToAvatar(fullRecipeJSON);

            // InRoom is checked first so CurrentRoom is read only inside a room. For example, with
            // MaxFullBody 8 and 9 players the user becomes half body; outside a room the result is
            // always full body.
            bool userIsHalfbody = PhotonNetwork.InRoom && (PhotonNetwork.CurrentRoom.PlayerCount > MaxFullBody || halfBodyOverride);
            if (userIsHalfbody == this._isHalfbody)
            {
                return;
            }
            this.ApplyHalfBodySwitch(userIsHalfbody);
        }

        InitialApply = true;
    }

    // This avatar is used for the LOBBY view of different avatars as well as the lobby view of your avatar
    private void LoadAvatarFromJson(string json)
    {
        string prefabName = AvatarConstants.GetPrefabNameFromJson(json);

        var startingUmaAvatar = umaAvatar;
        ChangeRacePrefab(prefabName);
        race = AvatarConstants.GetRaceByPrefabName(prefabName);

        if (umaAvatar == null)
        {
            Debug.LogError("LoadAvatarFromJson: umaAvatar is null after ChangeRacePrefab");
            return;
        }

        // Comparing references detects whether umaAvatar was replaced during ChangeRacePrefab.
        if (startingUmaAvatar == umaAvatar)
        {
            if (umaAvatar.activeRace?.racedata != null) {
                ApplyJsonSettings(umaAvatar.umaData);
                return;
            }
        }

        umaAvatar.CharacterCreated.AddListener(ApplyJsonSettings);


    }

    public void LoadAvatarNetwork(string json)
    {
        umaAvatar.LoadFromRecipeString(json);
    }

    #region ForceCustomization

    public void SetForceCustomizationKey(string key) {
        forceCustomizationKey = key;
    }

    public void SetForceCustString(string json) {
        forceCustomizationJSON = json;
    }

    /// <summary>
    /// Slots are cleared only when race data exists. After loading, OnForceCustomizationComplete
    /// runs on the next update to fix face indices and rebuild the network player.
    /// </summary>
    private void ForcedJSONCustomization(string json)
    {
        fullRecipeJSON = json;

        if (umaAvatar != null) {
            if (umaAvatar.activeRace?.racedata != null) {
                umaAvatar.ClearSlots();
            }
        }
        LoadAvatarFromJson(fullRecipeJSON);
        if (umaAvatar != null) {
            umaAvatar.CharacterUpdated.AddListener(OnForceCustomizationComplete);
        }
    }

    /// <summary>
    /// One-shot listener. It appends "_male" or "_female" by race to forceCustomizationKey; for
    /// example, key X on a male race looks up "X_male". A blank key or a missing or blank
    /// collection logs an error and stops before queueing completion.
    /// </summary>
    private void ForcedWardrobeCollectionCustomization(UMAData data)
    {
        umaAvatar.CharacterUpdated.RemoveListener(ForcedWardrobeCollectionCustomization);

        if (string.IsNullOrWhiteSpace(forceCustomizationKey))
        {
            Debug.LogError("ForcedWardrobeCollectionCustomization called with invalid forceCustomizationKey: '" + (forceCustomizationKey ?? "<NULL>") + "'");
            return;
        }
        string key = race == Race.Male ? $"{forceCustomizationKey}_male" : $"{forceCustomizationKey}_female";
        if (!AvatarConstants.avatarPresetCollections.TryGetValue(key, out string collection) || string.IsNullOrWhiteSpace(collection))
        {
            Debug.LogError(
                $"Could not find wardrobe collection for key '{key}'. " +
                $"forceCustomizationKey='{forceCustomizationKey}', race='{race}'. " +
                $"Available keys: {string.Join(", ", AvatarConstants.avatarPresetCollections.Keys)}");
            return;
        }

        SetDirectWardrobeCollection(collection);

        umaAvatar.CharacterUpdated.AddListener(OnForceCustomizationComplete);
    }

    /// <summary>
    /// One-shot. Re-resolves blink and speech blend-shape indices for the new mesh, then asks a
    /// linked network player, if present, to rebuild the local player.
    /// </summary>
    public void OnForceCustomizationComplete(UMAData data)
    {
        umaAvatar.CharacterUpdated.RemoveListener(OnForceCustomizationComplete);
        EnsureBlinkAndSpeakIndiciesAreCorrect();
        NetworkAvatarController linkedNetworkPlayer = GetComponent<LocalAvatarController>().linkedNetworkPlayer;
        if (linkedNetworkPlayer != null) { linkedNetworkPlayer.networkPlayer.RebuildLocalPlayer(); }
    }
    #endregion

    public void SetOnUpdatedListener() {
        previewAvatar.CharacterUpdated.AddListener(OnUpdated);
    }

    /// <summary>
    /// Refreshes the dna dictionary that SetDNA indexes.
    /// </summary>
    private void OnUpdated(UMAData data) {
        // Called after previewAvatar.BuildCharacter()
        dna = previewAvatar.GetDNA();
    }

    /// <summary>
    /// Dispatched by SaveAvatar and LoadAvatar, so this reapplies whatever those stored in
    /// VXRAccount.AvatarCustomization.
    /// </summary>
    public override void OnAvatarUpdated() {

        ApplyNewCustomizations(BrabeMex.Startup.VXRAccount.Instance.AvatarCustomization);
    }

    #region SetupListeners
    //These listener all remove themselves as it shouldn't apply ever again
    public void ApplyDnaListener(UMAData data) {
        avatarController.umaAvatar.CharacterUpdated.RemoveListener(ApplyDnaListener);
        ApplyJSONCustomizationsDirectToAvatar(fullRecipeJSON);
        avatarController.umaAvatar.GetComponentInChildren<SkinnedMeshRenderer>().enabled = true;
    }

    /// <summary>
    /// Runs directly or from CharacterCreated. After loading the recipe, it queues
    /// OneTimeHalfBodyCheck and, for collection presets, ForcedWardrobeCollectionCustomization;
    /// both fire on the same next update.
    /// </summary>
    private void ApplyJsonSettings(UMAData data) {
        umaAvatar.CharacterCreated.RemoveListener(ApplyJsonSettings);
        umaAvatar.LoadFromRecipeString(fullRecipeJSON);
        umaAvatar.CharacterUpdated.AddListener(OneTimeHalfBodyCheck);
        //Some presets need setting afterwards to force it(when forceCustomization is on)

        if (AvatarConstants.IsForcedWardrobeCollectionPreset(forceCustomizationKey))
        {
            umaAvatar.CharacterUpdated.AddListener(ForcedWardrobeCollectionCustomization);
        }
    }

    /// <summary>
    /// One-shot, registered by LoadAvatar before the preview loads. It resets the preview's Height
    /// to the default and fires AfterPreviewHeightReset three frames later.
    /// </summary>
    private void AddPreviewUpdatedListener(UMAData data)
    {
        previewAvatar.CharacterUpdated.RemoveListener(AddPreviewUpdatedListener);
        ResetDNAProperty(previewAvatar, "Height");
        StartCoroutine(InvokeAfterPreviewHeightReset());
    }

    #endregion

    #region BrabeMex

    /// <summary>
    /// Skipped when the mini menu exists, since it has already loaded the avatar.
    /// </summary>
    public override void OnBeforeReload() {
        if (VXRLMenu.MiniMenu) { return; /* Do not run, already loaded from the menu */ }
        LoadAvatar();
    }

    public override void OnModuleJoinedAndEntered(VXRLModuleInfo module) {
        LoadAvatar();
    }

    /// <summary>
    /// Unity's overloaded == reports destroyed components as null, so this avoids starting a
    /// coroutine on a destroyed object.
    /// </summary>
    public override void OnDevRoomLoaded() {
        // god forbid there is another instance of this in the scene.
        if (this == null) return;
        StartCoroutine(CheckIfHalfBody());
    }

    #endregion

    #region MiscHelpers

    public Race GetRace() {
        return race;
    }

    public ItemCompatibility GetItemCompatibility() {
        return itemCompatibility;
    }

    /// <summary>
    /// Falls back to the cached fullRecipeJSON while the live avatar has no race data to read a
    /// recipe from.
    /// </summary>
    public string GetCustomizationJson()
    {
        if (umaAvatar == null || umaAvatar.activeRace?.racedata == null) {
            return fullRecipeJSON;
        }
        return umaAvatar.GetCurrentRecipe();
    }

    /// <summary>
    /// One-shot listener that recenters hands through avatarController, read as a
    /// NetworkAvatarController.
    /// </summary>
    private void DelayResetTransform(UMAData arg0)
    {
        umaAvatar.CharacterUpdated.RemoveListener(DelayResetTransform);
        (avatarController as NetworkAvatarController).RecenterHands();
    }

    private bool CheckSlotIsOccupied(string slot) {
        if (umaAvatar.GetWardrobeItem(slot) != null) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Picks the default watch recipe by race; any other race gives an empty string.
    /// </summary>
    private string GetDefaultWatchRecipeFromJson(string json) {
        string prefabName = AvatarConstants.GetPrefabNameFromJson(json);
        Race race = AvatarConstants.GetRaceByPrefabName(prefabName);

        if (race == Race.Male) {
            return AvatarConstants.maleWatchDefaultRecipe;
        }
        else if (race == Race.Female) {
            return AvatarConstants.femaleWatchDefaultRecipe;
        }

        return "";
    }

    #endregion


    #region HandednessAndHandDependentSlots

    /// <summary>
    /// Keeps the current watch model and only moves it between hands. If the slot is empty, only
    /// the Watch slot falls back to the race default; other slots keep an empty name. Setting Watch
    /// also queues SetSleeveRollDNA so the sleeve is rolled on the watch arm after the rebuild.
    /// </summary>
    public void SetHandedSlot(string slot, bool setToPrimaryHand) {

        bool primaryIsRight = BrabeMex.Startup.VXRSettingsManager.Instance.PrimaryHandRight;
        string defaultRecipeName = "";
        // Check if the player already has an item in this slot


        if (CheckSlotIsOccupied(slot)) {
            // Get the recipe name of that item
            defaultRecipeName = umaAvatar.GetWardrobeItem(slot).name;
        } else if (slot == AvatarConstants.Slot.Watch.ToString()) {
            defaultRecipeName = GetDefaultWatchRecipeFromJson(this.fullRecipeJSON);
        }

        // Get the opposite hand recipe name for that slot
        string oppositeHandRecipeName = GetOppositeHandRecipeName(primaryIsRight, setToPrimaryHand, defaultRecipeName);


        // Set the recipe to be the opposite hand recipe
        SetDirectWardrobeRecipe(slot, oppositeHandRecipeName);

        if (slot == AvatarConstants.Slot.Watch.ToString()) {
            umaAvatar.CharacterUpdated.AddListener(SetSleeveRollDNA);
        }
    }

    // If you change the intensity on anything after 1 beware that you will have too and you might want to change the forcing to 0 in non prim hand too
    // This DNA is for the globla DynamicDNAConverter
    private void SetSleeveRollDNA(UMAData data) {
        umaAvatar.CharacterUpdated.RemoveListener(SetSleeveRollDNA);

        bool primaryIsRight = BrabeMex.Startup.VXRSettingsManager.Instance.PrimaryHandRight;

        string rightHandSleeveDNA = "SleeveRoll_R";
        string leftHandSleeveDNA = "SleeveRoll_L";

        string primaryHandSleeveDNA = primaryIsRight ? leftHandSleeveDNA : rightHandSleeveDNA; // "must go back" 
        string nonPrimaryHandSleeveDNA = primaryIsRight ? rightHandSleeveDNA : leftHandSleeveDNA; // "do nothing" 

        // Use the SleeveRoll blendshape 
        int blendShapeIndex = 0;
        // The matching sleeveRoll blend shape tells whether the current mesh has sleeves at all.
        Mesh avatarMesh = umaAvatar.GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh;

        if (primaryHandSleeveDNA == rightHandSleeveDNA) {
            blendShapeIndex = avatarMesh.GetBlendShapeIndex("sleeveRoll_R");
            if (blendShapeIndex != -1) {
                cachedRightSleeveIndex = blendShapeIndex;
            }
        }
        else {
            blendShapeIndex = avatarMesh.GetBlendShapeIndex("sleeveRoll_L");
            if (blendShapeIndex != -1) {
                cachedRightSleeveIndex = blendShapeIndex;
            }
        }

        // No sleeve blend shape means the outfit has no sleeves, so the flag is cleared and no DNA
        // is written. The next sleeved outfit will then apply DNA again.
        if (blendShapeIndex == -1) {
            if (hasSleeves)
            {
                hasSleeves = false;
            }
            return;
        }


        // DNA is written only when sleeves newly appear or the watch side changed since the last
        // call.
        if (!hasSleeves || cachedSleeveRollSide != primaryHandSleeveDNA) {


            SetDNADirect(primaryHandSleeveDNA, 1, true);
            SetDNADirect(nonPrimaryHandSleeveDNA, 0.5f, true);

            hasSleeves = true;
        }


        cachedSleeveRollSide = primaryHandSleeveDNA;
    }

    /// <summary>
    /// Despite its name, this returns the recipe for whichever hand setToPrimaryHand selects, not
    /// always the opposite one. "_R_" is checked before "_L_", and Replace changes every
    /// occurrence. For example, with the primary hand left and setToPrimaryHand true, "X_R_01"
    /// becomes "X_L_01". Names with neither marker, including "", are returned unchanged.
    /// </summary>
    private string GetOppositeHandRecipeName(bool primaryIsRight, bool setToPrimaryHand, string currentRecipeName) {
        string leftHand = "_L_";
        string rightHand = "_R_";

        string primaryHand = primaryIsRight ? rightHand : leftHand;
        string nonPrimaryHand = primaryIsRight ? leftHand : rightHand;

        string sideToSwitchTo = setToPrimaryHand ? primaryHand : nonPrimaryHand;

        // Check if the name contains "_R_", e.g "ES_M_Watch_R_01"
        if (currentRecipeName.Contains(rightHand)) {
            // Replace the current hand with the opposite hand,  e.g "ES_M_Watch_L_01"
            currentRecipeName = currentRecipeName.Replace(rightHand, sideToSwitchTo);

            return currentRecipeName;
        }
        else if (currentRecipeName.Contains(leftHand)) {
            // Replace the current hand with the opposite hand,  e.g "ES_M_Watch_L_01"
            currentRecipeName = currentRecipeName.Replace(leftHand, sideToSwitchTo);

            return currentRecipeName;
        }

        return currentRecipeName;
    }

    /// <summary>
    /// Exact, case-sensitive match against the HandDependentSlots enum names.
    /// </summary>
    private bool CheckIsHandDependent(string slot) {
        string[] types = Enum.GetNames(typeof(AvatarConstants.HandDependentSlots));
        foreach (string type in types) {
            if (slot == type) {
                return true;
            }
        }

        return false;
    }
    #endregion

    #region UseRandomAvatar
    /// <summary>
    /// Replaces every "Clone" in the recipe with "Random"; CheckJSONisRandom then detects the
    /// marker anywhere in the text.
    /// </summary>
    private string MarkJSONAsRandom(string json)
    {
        if (json.Contains("Clone"))
        {
            return json.Replace("Clone", "Random");
        }
        return json;
    }

    private bool CheckJSONisRandom(string json)
    {
        return json.Contains("Random");
    }

    public void SetUsingRandom(bool value)
    {
        usingRandom = value;
    }
    #endregion

    #region SharedColorJsonHelpers

    /// <summary>
    /// Scans characterColors for entries whose name matches and takes the first three values as r,
    /// g, b. Alpha stays 0 from the default Color. Without a break, the last match wins, and no
    /// match returns (0,0,0,0).
    /// </summary>
    public Color GetDNAColorValueFromJson(string json, string colorName)
    {
        JObject jsonObject = JObject.Parse(json);

        JArray colorsArray = (JArray)jsonObject["characterColors"];
        Color color = new Color();

        foreach (JToken color_ in colorsArray)
        {
            string name = color_["name"].ToString();

            if (name == colorName)
            {
                JArray values = (JArray)color_["colors"];

                float rValue = (float)values[0];
                float gValue = (float)values[1];
                float bValue = (float)values[2];
                
                color.r = rValue;
                color.g = gValue;
                color.b = bValue;
            }
            
        }

        return color;
    }

    /// <summary>
    /// Writes r, g, b into the first matching entry only, leaving any fourth value untouched. An
    /// unmatched name returns the JSON re-serialized without changes.
    /// </summary>
    public string SetDNAColorValueFromJson(string json, string colorName, Color newColor)
    {
        // Parse the JSON
        JObject jsonObject = JObject.Parse(json);
        JArray colorsArray = (JArray)jsonObject["characterColors"];

        // Search for the color by name in the characterColors array
        foreach (JToken color_ in colorsArray)
        {
            string name = color_["name"].ToString();

            if (name == colorName)
            {
                // Update the color values in the colors array
                JArray values = (JArray)color_["colors"];
                values[0] = newColor.r;
                values[1] = newColor.g;
                values[2] = newColor.b;
                break;
            }
        }

        // Convert the JSON object back to a compact string
        return jsonObject.ToString(Formatting.None);
    }
    #endregion

    #region SaveDefault LoadAndApply
    /// <summary>
    /// The DNA list is embedded as an escaped JSON string inside the recipe, so the patterns match
    /// backslash-quoted keys. Only integer values followed by a comma match. For example, the text
    /// {\"name\":\"Height\",\"value\":200}, becomes the same entry with value 128.
    /// </summary>
    private string UpdateCustomizationString(string json) {
        // Regex to find the "name":"Height" property followed by a number
        string pattern = @"{\\""name\\"":\\""Height\\"",\\""value\\"":\d+},";

        json = Regex.Replace(json, pattern, "{\\\"name\\\":\\\"Height\\\",\\\"value\\\":128},");

        //Replace outdated DNA with their new names
        if (!json.Contains(AvatarConstants.outdatedDNAValuesToRemove[0])) { return json; }

        foreach (var entry in AvatarConstants.outdatedDNAValuesToOverwrite)
        {
            if (json.IndexOf(entry.Key) != -1)
            {
                string overwritePattern = @"{\\""name\\"":\\""" + entry.Key + @"\\"",\\""value\\"":\d+},";
                // Renamed entries keep their position but take value 128 under the new name.
                json = Regex.Replace(json, overwritePattern, "{\\\"name\\\":\\\"" + entry.Value + "\\\",\\\"value\\\":128},");
            }
        }

        //Delete old DNA
        foreach (var entry in AvatarConstants.outdatedDNAValuesToRemove)
        {
            string removePattern = @"{\\""name\\"":\\""" + entry + @"\\"",\\""value\\"":\d+},";
            json = Regex.Replace(json, removePattern, string.Empty);
        }

        //Add new DNA
        int index = json.IndexOf("Hands");
        if (index != -1)
        {
            int bracketIndex = json.IndexOf('}', index);
            if (bracketIndex != -1)
            {
                json = json.Insert(bracketIndex + 1, AvatarConstants.updatedDNAValues);
            }
        }

        // The migrated recipe is persisted so the next load finds it already converted.
        string fullBase64EncodedRecipe = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

        if (BrabeMex.Startup.VXRAccount.Instance.IsLoggedIn && !BrabeMex.Startup.VXRAccount.Instance.IsLoggedInDemoAccount) {
            BrabeMex.Startup.VXRAccount.Instance.SetKeyValueInNexus(AvatarConstants.keystoreCustomizationName, fullBase64EncodedRecipe);
        }
        else {
            PlayerPrefs.SetString(AvatarConstants.keystoreCustomizationName, fullBase64EncodedRecipe);
            VXRLDebugLogger.Logger?.NexusLog($"PlayerPrefs pair '{AvatarConstants.keystoreCustomizationName}'/'{fullBase64EncodedRecipe}' successfully added to PlayerPrefs.",
            VXRLDebugLogger.LogType.AVATAR_CUSTOMIZATION, LogType.Log);

            PlayerPrefs.Save();
        }

        return json;
    }

    /// <summary>
    /// Copies the live avatar's Height into the preview and keeps the preview's old value. The
    /// saved recipe thus has the live avatar's height, and the preview's own value is restored at
    /// the end.
    /// </summary>
    public void SaveAvatar()
    {
        float tempHeight = CopyHeightToAvatar(umaAvatar, previewAvatar);

        string customizations = previewAvatar.GetCurrentRecipe();

        if (usingRandom)
        {
            customizations = MarkJSONAsRandom(customizations);
        }

        this.fullRecipeJSON = customizations;

        VXRLDebugLogger.Logger?.NexusLog("Full recipe: " + customizations, VXRLDebugLogger.LogType.AVATAR_CUSTOMIZATION, LogType.Log);

        string fullBase64EncodedRecipe = Convert.ToBase64String(Encoding.UTF8.GetBytes(customizations));

        if (BrabeMex.Startup.VXRAccount.Instance.IsLoggedIn && !BrabeMex.Startup.VXRAccount.Instance.IsLoggedInDemoAccount ) {
            BrabeMex.Startup.VXRAccount.Instance.SetKeyValueInNexus("CustomAvatar3", fullBase64EncodedRecipe);
        }
        else
        {
            PlayerPrefs.SetString("CustomAvatar3", fullBase64EncodedRecipe);
            VXRLDebugLogger.Logger?.NexusLog($"PlayerPrefs pair 'CustomAvatar3'/'{fullBase64EncodedRecipe}' successfully added to PlayerPrefs.",
            VXRLDebugLogger.LogType.AVATAR_CUSTOMIZATION, LogType.Log);

            PlayerPrefs.Save();
        }

        //this sets the loaded avatar to the customizations of the preview avatar (which is what saveAvatar is causing)
        customizations = previewAvatar.GetCurrentRecipe();
        fullRecipeJSON = customizations;
        SetAvatarCustomization(customizations);
        LoadAvatarFromJson(customizations);

        // Saving our avatar triggers the OnVXRLCallback
        VXRLCallbackDispatch.TriggerVXRLCallback(VXRLCallbackMethod.OnAvatarUpdated, (vxrlListener) => vxrlListener.OnAvatarUpdated());

        ResetAvatarHeightDNA(previewAvatar, tempHeight);
    }

    /// <summary>
    /// Source priority for logged-in, non-demo accounts: the account key, then PlayerPrefs (copied
    /// up to the account), then a random recipe. Offline, PlayerPrefs is used, then a random
    /// recipe. Whatever is found is migrated, loaded into the preview, possibly replaced by a
    /// forced preset, and applied to the live avatar. AfterAvatarLoaded fires on every path.
    /// </summary>
    public void LoadAvatar()
    {
        Start();
        BeforeAvatarLoaded?.Invoke();
        string customization = "";
        string fullRecipe = "";

        if (BrabeMex.Startup.VXRAccount.Instance.IsLoggedIn && !BrabeMex.Startup.VXRAccount.Instance.IsLoggedInDemoAccount)
        {
            BrabeMex.Startup.VXRAccount.Instance.FetchKeyValueInNexus("CustomAvatar3", out customization);

            //If CustomAvatar3 doesn't exist in the account, try the locally saved one
            if (string.IsNullOrEmpty(customization))
            {
                //migrate
                customization = PlayerPrefs.GetString("CustomAvatar3");

                // We just need something to work with for the next method
                if (string.IsNullOrEmpty(customization))
                {
                    fullRecipe = AvatarConstants.GetRandomAvatarJSON();
                    SetAvatarCustomization(fullRecipe);
                }
                else
                {
                    BrabeMex.Startup.VXRAccount.Instance.SetKeyValueInNexus("CustomAvatar3", customization);
                    byte[] data = Convert.FromBase64String(customization);
                    fullRecipe = Encoding.UTF8.GetString(data);
                }
                //Just in case
                usingRandom = true;
            }
            else
            {
                byte[] data = Convert.FromBase64String(customization);
                fullRecipe = Encoding.UTF8.GetString(data);
                usingRandom = CheckJSONisRandom(fullRecipe);
            }
        }
        else {
            customization = PlayerPrefs.GetString("CustomAvatar3");
            // A missing key gives "", which decodes to an empty array without throwing, so the
            // random branch below handles it.
            byte[] data = Convert.FromBase64String(customization);
            fullRecipe = Encoding.UTF8.GetString(data);

            if (!string.IsNullOrEmpty(customization))
            { 
                usingRandom = CheckJSONisRandom(fullRecipe);
            }
            else
            {
                fullRecipe = AvatarConstants.GetRandomAvatarJSON();
                SetAvatarCustomization(fullRecipe);
                usingRandom = true;
            }
        }

        if (fullRecipe != null)
        {
            // Apply changes here instead of 10 places else where for our current and future DNA values
            // No positional outside of 0 or 1 and scaling down of canines
            fullRecipe = UpdateCustomizationString(fullRecipe);
            if (usingRandom)
            {
                fullRecipe = MarkJSONAsRandom(fullRecipe);
            }
            fullRecipeJSON = fullRecipe;

            if (previewAvatar != null) { 
                // Registered before loading so the next preview update resets its height.
                previewAvatar.CharacterUpdated.AddListener(AddPreviewUpdatedListener);

                try
                {
                    previewAvatar.LoadFromRecipeString(fullRecipeJSON);
                }
                catch
                {
                    fullRecipeJSON = AvatarConstants.defaultRecipeJSON;
                    previewAvatar.LoadFromRecipeString(fullRecipeJSON);
                }
            }

            // A whole-recipe preset returns early, skipping LoadAvatarFromJson, the save and the
            // OnAvatarUpdated dispatch. Collection presets continue here and are applied later by
            // ApplyJsonSettings.
            if (!string.IsNullOrEmpty(forceCustomizationKey))
            {
                if (avatarPresetDictionary.TryGetValue(forceCustomizationKey, out string forcedJson))
                {
                    forceCustomizationJSON = forcedJson;
                    ForcedJSONCustomization(forceCustomizationJSON);
                    InitialApply = true;

                    AfterAvatarLoaded?.Invoke();

                    return;
                }
                else if (!AvatarConstants.IsForcedWardrobeCollectionPreset(forceCustomizationKey))
                {
                    Debug.LogError(
                        $"Unknown customAvatarPreset '{forceCustomizationKey}'. JSON keys: {string.Join(", ", AvatarConstants.avatarPresetDictionary.Keys)}. " +
                        $"Collection keys: {string.Join(", ", AvatarConstants.avatarPresetCollections.Keys)}");
                }
            }


            LoadAvatarFromJson(fullRecipeJSON);

            //Only save when it's your first time applying customizations. One Save after that to "fix" the trailing commas from the random avatar
            if (usingRandom && !VXRLMenu.MiniMenu)
            {
                SaveAvatar();
            }

            VXRLDebugLogger.Logger?.NexusLog("Loaded avatar info: " + fullRecipe, VXRLDebugLogger.LogType.AVATAR_CUSTOMIZATION, LogType.Log);
            SetAvatarCustomization(fullRecipe);

            // A stored recipe without the Random marker counts as customized before.
            BrabeMex.Startup.VXRAccount.Instance.HasCustomizedBefore = !usingRandom;

            FirstTimeBadges.UpdateBadge("avatar_customization");
        }
        BrabeMex.Startup.VXRLCallbackDispatch.TriggerVXRLCallback(
            VXRLCallbackMethod.OnAvatarUpdated,
            (vxrlListener) => vxrlListener.OnAvatarUpdated()
        );

        AfterAvatarLoaded?.Invoke();
    }

    private void SetAvatarCustomization(string json)
    {
        BrabeMex.Startup.VXRAccount.Instance.AvatarCustomization = json;
    }


    //return value is a temp value that we should reapply after
    // necessary because we are manually calculating height just for the scroll view preview
    // This is mostly used when we don't want to see the big to small height transition of each character
    // when saving your own character
    private float CopyHeightToAvatar(DynamicCharacterAvatar from, DynamicCharacterAvatar to) {
        Dictionary<string, DnaSetter> dnaTo = to.GetDNA();
        Dictionary<string, DnaSetter> dnaFrom = from.GetDNA();

        float tempHeightValue = 0;

        DnaSetter heightDnaToSet;
        bool foundDna = dnaTo.TryGetValue("Height", out heightDnaToSet);

        DnaSetter heightDnaNewValue;
        bool foundNewDna = dnaFrom.TryGetValue("Height", out heightDnaNewValue);

        if (foundDna)
        {
            tempHeightValue = heightDnaToSet.Value;

            if (foundNewDna)
            {
                heightDnaToSet.Set(heightDnaNewValue.Value); // so it doesn't see a height change
                Debug.Log("Temp Clear Height");
                return tempHeightValue;
            }
        }

        return 0f;
    }

    /// <summary>
    /// Expects a Height entry; TryGetValue's result is not checked before Set is called.
    /// </summary>
    private void ResetAvatarHeightDNA(DynamicCharacterAvatar avatar, float height) {
        // Then set the DNA back to the temp value to fix the problem for the local user ( they see a big to small preview of the avatar always )
        avatar.GetDNA().TryGetValue("Height", out DnaSetter heightDna);
        heightDna.Set(height);
    }
    #endregion

    #region AddPreviewAvatarResetListener

    // Needed because the preview avatar doesn't refresh after updating the previouslyAvatar height back
    // to its original self
    private IEnumerator InvokeAfterPreviewHeightReset() {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        AfterPreviewHeightReset?.Invoke();
    }
    #endregion

    #region Half-body

    public UnityEvent OnAvatarLoadedDelayed;
    public UnityEvent<bool> OnChangeHalfBody;
    public UnityEvent AfterPreviewHeightReset;
    public UnityEvent BeforeAvatarLoaded;
    public UnityEvent AfterAvatarLoaded;

    public bool getRecipe;
    public bool applyRecipe;
    public bool loadSpaceSuit;
    public bool loadCollection;
    public bool setWatch;
    /// <summary>
    /// When in a room, forces half body regardless of the player count.
    /// </summary>
    public bool halfBodyOverride;

    private Transform rightHandParent;
    private Transform leftHandParent;
    public bool usingRandom;
    private int cachedLeftSleeveIndex;
    private int cachedRightSleeveIndex;
    bool hasSleeves = false;

    bool applyDelayedIKSwap = false;
    /// <summary>
    /// While full body, waits until VRIK exists and is enabled so the IK swap does not run before
    /// IK is set up. It then loads or unloads the race's half-body collection, applies the IK swap
    /// and, on the next update, fixes face indices and rebuilds the network player. Nothing changes
    /// when the computed mode equals the current one.
    /// </summary>
    public IEnumerator CheckIfHalfBody()
    {
        if (isNetworkCustomizer) { yield break; }
        if (!_isHalfbody) {
            yield return new WaitUntil(() =>
                this.autohandVRIKInitializer
                && this.autohandVRIKInitializer.vrik
                && this.autohandVRIKInitializer.vrik.enabled);
        }

        bool userIsHalfbody = PhotonNetwork.InRoom && (PhotonNetwork.CurrentRoom.PlayerCount > MaxFullBody || halfBodyOverride);
        if (userIsHalfbody == this._isHalfbody) { yield break; }

        string halfBodyKey = "";
        if (race == Race.Male) { halfBodyKey = "half_male"; }
        else { halfBodyKey = "half_female"; }

        string collection = "";
        avatarPresetCollections.TryGetValue(halfBodyKey, out collection);

        if (!userIsHalfbody)
        {
            UnsetDirectWardrobeCollectionHeavy(userIsHalfbody, collection);
        }
        else
        {
            SetDirectWardrobeCollectionHeavy(userIsHalfbody, collection);
        }

        this.ApplyHalfBodySwitch(userIsHalfbody);

        umaAvatar.CharacterUpdated.AddListener(OnForceCustomizationComplete);
    }

    /// <summary>
    /// Player count changes can cross MaxFullBody, so each join and leave re-runs the check.
    /// </summary>
    public override void OnPlayerEnteredRoom(Player newPlayer) {
        if (this == null) return;
        StartCoroutine(CheckIfHalfBody());
    }

    public override void OnPlayerLeftRoom(Player otherPlayer) {
        if (this == null) return;
        StartCoroutine(CheckIfHalfBody());
    }

    /// <summary>
    /// One-shot after the recipe loads. It fixes face indices before the destroyed check and then
    /// evaluates half-body mode.
    /// </summary>
    private void OneTimeHalfBodyCheck(UMAData data)
    {
        umaAvatar.CharacterUpdated.RemoveListener(OneTimeHalfBodyCheck);
        EnsureBlinkAndSpeakIndiciesAreCorrect();
        if (this == null) return;
        StartCoroutine(CheckIfHalfBody());
    }

    public void ApplyHalfBodySwitch(bool becomingHalfBody)
    {
        _isHalfbody = becomingHalfBody;
        if (isNetworkCustomizer) { 
            // Half body raises the minimum IK LOD to 1; full body sets it back to 0.
            netPlayerLOD.MinIKLOD = _isHalfbody ? 1 : 0;
        }
        ApplyIKSwap();
    }

    public void ApplySit(bool isSitting)
    {
        _isSitting = isSitting;
        ApplyIKSwap();
    }

    /// <summary>
    /// Chooses one of four IKSwapper modes from _isHalfbody and _isSitting. With no live avatar
    /// yet, it sets a flag so Update retries each frame until one exists.
    /// </summary>
    private void ApplyIKSwap()
    {
        if (umaAvatar == null) {
            applyDelayedIKSwap = true;
            return;
        }
        if (!_isHalfbody)
        {
            if (_isSitting)
            {
                umaAvatar.GetComponent<IKSwapper>().SwapTo(IKSwapper.SwapType.FullSitting, avatarController.BodyPlaceTarget);
            }
            else
            {
                umaAvatar.GetComponent<IKSwapper>().SwapTo(IKSwapper.SwapType.FullStanding, avatarController.BodyPlaceTarget);
            }
        }
        else
        {
            if (_isSitting)
            {
                umaAvatar.GetComponent<IKSwapper>().SwapTo(IKSwapper.SwapType.HalfSitting, avatarController.BodyPlaceTarget);
            }
            else
            {
                umaAvatar.GetComponent<IKSwapper>().SwapTo(IKSwapper.SwapType.HalfStanding, avatarController.BodyPlaceTarget);
            }
        }
    }

    /// <summary>
    /// The speak and blink components are fetched once and reused. Both rebind their blend-shape
    /// indices to the current mesh, then all weights are zeroed.
    /// </summary>
    public void EnsureBlinkAndSpeakIndiciesAreCorrect()
    {
        if (blendSpeak == null) blendSpeak = umaAvatar.GetComponent<BlendShapeSpeak>();
        if (eyeBlink == null) eyeBlink = umaAvatar.GetComponent<EyeBlink_v2>();
        blendSpeak.ApplyProperSpeakingIndicies();
        eyeBlink.ApplyProperBlinkIndex();
        ResetAllBlendshapesToZero();
    }

    //The shape key weights of the last outfit are still applied after you switch to a lobby model via UMA,
    //this resets them back to 0
    private void ResetAllBlendshapesToZero()
    {
        // Only renderer 0 is touched. Every blend-shape weight is set to 0; for a mesh with 40
        // shapes, indices 0 through 39 are cleared.
        if (umaAvatar && umaAvatar.umaData && umaAvatar.umaData.GetRenderer(0) && umaAvatar.umaData.GetRenderer(0).sharedMesh)
        {
            SkinnedMeshRenderer meshRenderer = umaAvatar.umaData.GetRenderer(0);
            if (meshRenderer == null) { return; }
            Mesh mesh = meshRenderer.sharedMesh;
            if (mesh == null) { return; }
            for (int i = 0, c = mesh.blendShapeCount; i < c; i++)
            {
                meshRenderer.SetBlendShapeWeight(i, 0);
            }
        }
    }
    #endregion
}
