/*
 * Watch panel that lists the available tools and shows the selected one's state. PopulateFromTools
 * builds one button per tool, leaving out dev-only tools unless dev tools are allowed, and wires
 * each tool menu's events to the watch. SetDetails is the single refresh point: every selection,
 * spawn, menu, reload, VR or login change goes through it to toggle the spawn, despawn and menu
 * buttons. When a requirement is unmet it shows a translated blocker message instead. Spawning
 * itself goes through the SELSABEXTools instance passed to SetToolsInstance.
 */
using System.Collections.Generic;
using Autohand.Demo;
using NaughtyAttributes;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BrabeMex.Startup;
using SELSABEXCallbacks = VXRLCallbacks;
using SELSABEXWatch = VXRLWatch;
using SELSABEXToolButton = VXRLToolButton;
using SELSABEXJoinState = BrabeMex.Startup.VXRLJoinState;
using SELSABEXToolMenu = VXRLToolMenu;
using SELSABEXTranslationHandler = VXRLTranslationHandler;
using SELSABEXTranslation = VXRLTranslation;
using SELSABEXDevBuild = VXRLDevBuild;
using SELSABEXDownloadState = BrabeMex.Startup.VXRLDownloadState;
using SELSABEXMenu = VXRLMenu;

public class SELSABEXToolsMenuWatch : SELSABEXCallbacks
{
    [SerializeField] private SELSABEXWatch watch;

    [SerializeField] private GameObject blocker;

    [SerializeField] private TextMeshProUGUI title;

    [SerializeField] private TextMeshProUGUI blockerText;
    [SerializeField] private Button spawnButton;
    [SerializeField] private Button despawnButton;
    [SerializeField] private Button menuButton;

    [SerializeField] private SELSABEXToolButton buttonPrefab;

    private SELSABEXTools.SELSABEXTool selectedTool;
    private SELSABEXTools toolsInstance;

    private bool isInVR;
    private bool isLoggedIn;
    private bool hasReloaded;

    private List<SELSABEXToolButton> instantiatedButtons = new();

    /// <summary>
    /// Dev tools are allowed in a dev build, when the current module is a dev bundle, or when there
    /// is no join state. Otherwise they are allowed when the session did not begin in the starting
    /// scene or the join state is pre-dev-room or in a dev room.
    /// </summary>
    public static bool IncludeDevTools
    {
        get
        {
            if (SELSABEXDevBuild.IsDevBuild)
            {
                return true;
            }

            if (SELSABEXDownloadState.Instance && SELSABEXDownloadState.Instance.CurrentModule != null && SELSABEXDownloadState.Instance.CurrentModule.IsDevBundle)
            {
                return true;
            }

            if (!SELSABEXJoinState.Instance)
            {
                return true;
            }

            return !SELSABEXJoinState.Instance.BeganInStartingScene ||
                   SELSABEXJoinState.CurrentState == SELSABEXJoinState.PreInDevRoom ||
                   SELSABEXJoinState.CurrentState == SELSABEXJoinState.InDevRoom;
        }
    }

    public void SetToolsInstance(SELSABEXTools source)
    {
        toolsInstance = source;
    }

    public void PopulateFromTools(SELSABEXTools.SELSABEXTool[] tools)
    {
        // Buttons from an earlier call are destroyed first, so repopulating replaces the list
        // instead of adding to it.
        if (instantiatedButtons != null)
        {
            foreach (var toolButton in instantiatedButtons)
            {
                if (toolButton != null && toolButton.gameObject != null)
                {
                    Destroy(toolButton.gameObject);
                }
            }
        }

        instantiatedButtons.Clear();

        foreach (var tool in tools)
        {
            if (tool.devOnly && !IncludeDevTools)
            {
                continue;
            }

            if (tool.menu)
            {
                tool.menu.moveToWatch += MoveMenu;
                tool.menu.updateWatch += watch.ReloadWindows;
                tool.menu.backButtonClick += ReopenToolsMenu;

                tool.menu.SetUpListeners();
            }

            // The prefab reference acts as an in-scene template: clones go under the same parent
            // and are activated explicitly.
            var toolButtonInstance = Instantiate(buttonPrefab, buttonPrefab.transform.parent);
            toolButtonInstance.icon.sprite = tool.icon;
            toolButtonInstance.tool = tool;
            toolButtonInstance.onSelect += Select;
            toolButtonInstance.gameObject.SetActive(true);

            // Without a tools instance, spawn prefabs get no despawn hook, so self-despawning
            // objects are not cleared from the tool.
            if (toolsInstance)
            {
                toolButtonInstance.tool.spawnPrefab.DespawnEvent += () => { toolsInstance.SpawnButton(toolButtonInstance.tool); }; //when the object despawns by its own, time out or etc. we need to know to allow re-spawning
            }

            instantiatedButtons.Add(toolButtonInstance);
        }
    }

    private void Select(SELSABEXTools.SELSABEXTool tool)
    {
        SetDetails(tool);
    }

    /// <summary>
    /// The tool list reopens only while the watch itself is visible.
    /// </summary>
    private void ReopenToolsMenu()
    {
        if (watch.watchObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
    }

    private void MoveMenu(SELSABEXToolMenu menu)
    {
        menu.SetParent(watch.toolsContainer);
    }

    /// <summary>
    /// SpawnButton toggles spawn or despawn, then refreshes so the spawn and despawn buttons swap.
    /// </summary>
    public void SpawnButton()
    {
        if (toolsInstance)
        {
            toolsInstance.SpawnButton(selectedTool);
        }

        SetDetails(selectedTool);
    }

    /// <summary>
    /// This swaps the tool list for the tools container and lets the tool's own menu open there.
    /// </summary>
    public void MenuButton()
    {
        if (selectedTool == null)
        {
            return;
        }

        watch.toolsContainer.gameObject.SetActive(true);
        gameObject.SetActive(false);

        if (selectedTool.menu)
        {
            selectedTool.menu.MenuButton();
        }

        SetDetails(selectedTool);
    }

    public override void OnReloadComplete()
    {
        base.OnReloadComplete();
        hasReloaded = true;

        // The refresh runs inside a try so that an exception during a reload callback is
        // swallowed, and hasReloaded stays set either way.
        try
        {
            SetDetails(selectedTool);
        }
        catch
        {
        }
    }

    public void InVR(bool isInVR)
    {
        this.isInVR = isInVR;

        SetDetails(selectedTool);
    }

    public void LoggedIn(bool isLoggedIn)
    {
        this.isLoggedIn = isLoggedIn;

        SetDetails(selectedTool);
    }

    /// <summary>
    /// The selection is stored before the null check, so passing null clears the selection and
    /// leaves the panel as it is.
    /// </summary>
    private void SetDetails(SELSABEXTools.SELSABEXTool incomingTool)
    {
        selectedTool = incomingTool;

        if (selectedTool == null)
        {
            return;
        }

        SELSABEXTranslationHandler.TranslateImmediate(title, selectedTool.translationKey);

        // Creator Space counts as available only when a mini menu exists and its manager uses the
        // creator menu.
        var notInCreatorSpace = selectedTool.requiresCreatorSpace && (!SELSABEXMenu.MiniMenu || !SELSABEXMenu.NonLobby.MiniMenuManager.useCreatorMenu);
        var notInVR = selectedTool.requiresVR && !isInVR;
        var notLoggedIn = selectedTool.requiresLogin && !isLoggedIn;
        var notOther = !selectedTool.spawnPrefab.AdditionalSpawnRequirements();

        // Nothing is accessible before the first reload, whatever the tool's requirements.
        var accessible = hasReloaded && !notInCreatorSpace && !notInVR && !notLoggedIn && !notOther;

        // Spawn and despawn are exclusive: spawn shows only when no instance exists, and despawn
        // only when one does.
        spawnButton.gameObject.SetActive(accessible && !selectedTool.theSpawnedObject);
        despawnButton.gameObject.SetActive(accessible && selectedTool.theSpawnedObject);
        menuButton.gameObject.SetActive(accessible && selectedTool.menu); //selectedTool.menu handles its button viability internally

        blocker.SetActive(!accessible);

        string blockerKey = null;

        // Only the first unmet condition is shown, in the order load, Creator Space, VR, login,
        // other. For example, a VR-and-login tool after reload, outside VR, shows the VR message.
        // The tool's translation key fills the message.
        if (!hasReloaded)
        {
            blockerKey = "vxrltool_blocker_load";
        }
        else if (notInCreatorSpace)
        {
            blockerKey = "vxrltool_blocker_cspace";
        }
        else if (notInVR)
        {
            blockerKey = "vxrltool_blocker_vr";
        }
        else if (notLoggedIn)
        {
            blockerKey = "vxrltool_blocker_login";
        }
        else if (notOther)
        {
            blockerKey = "vxrltool_blocker_other";
        }

        if (!string.IsNullOrEmpty(blockerKey))
        {
            SELSABEXTranslationHandler.TranslateImmediate(blockerText, blockerKey, new SELSABEXTranslation(selectedTool.translationKey));
        }
    }
}
