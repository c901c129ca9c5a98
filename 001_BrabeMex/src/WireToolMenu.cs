/*
 * Menu for the wiring tool that builds one toggle per verbosity flag, except the first enum value,
 * and keeps the connected tool's verbosity in step with them. Toggles are created on the first
 * non-null connection and start from the tool's default config without firing their listeners.
 * Each later change is written to whichever tool is connected at that moment. Every connection
 * also pushes all current toggle states to the new tool, so a replacement tool takes on the menu's
 * choices.
 */
using System.Linq;
using Pelvotia;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VXRLToolSpawned = SELSABEXToolSpawned;

public class WireToolMenu : VXRLToolMenu
{
    [SerializeField]
    private GameObject selectorPrefab;

    [SerializeField]
    private Transform selectorParent;

    private WiringTool _tool;

    /// <summary>
    /// Enum.GetValues orders values by their underlying number; both loops start at index 1, so the
    /// lowest value gets no toggle and slot 0 of _toggles stays empty.
    /// </summary>
    private readonly WiringTool.VerbMode[] _flags =
        System.Enum.GetValues(typeof(WiringTool.VerbMode)).Cast<WiringTool.VerbMode>().ToArray();
    private Toggle[] _toggles;
    private bool _togglesInitialized;

    private void EnsureTogglesInitialized()
    {
        if (_togglesInitialized) return;
        // Set before building, so toggles are created only once even across many connections.
        _togglesInitialized = true;

        _toggles = new Toggle[_flags.Length];
        for (int i = 1; i < _flags.Length; i++)
        {
            var flag = _flags[i];
            var key = flag switch
            {
                WiringTool.VerbMode.LOG => "common_log",
                WiringTool.VerbMode.ERROR => "common_error",
                _ => "common_basic",
            };

            GameObject selector = Instantiate(selectorPrefab, selectorParent);
            selector.SetActive(true);

            var toggle = selector.GetComponentInChildren<Toggle>();
            // The lambda captures this iteration's flag and reads _tool when fired, so it always
            // targets the tool connected at that time.
            toggle.onValueChanged.AddListener(newValue =>
            {
                if (_tool) _tool.SetVerbosity(flag, newValue);
            });

            // Match the tool's default verbosity without firing the listener.
            toggle.SetIsOnWithoutNotify(WiringTool.DefaultVerbConfig.HasFlag(flag));
            _toggles[i] = toggle;

            TMP_Text label = selector.GetComponentInChildren<TMP_Text>();
            VXRLTranslationHandler.TranslateImmediate(label, key);
        }
    }

    public override void ConnectTool(VXRLToolSpawned spawnedTool)
    {
        base.ConnectTool(spawnedTool);

        if (!spawnedTool)
        {
            // With no tool, toggle listeners do nothing until a tool connects again.
            _tool = null;
            return;
        }

        EnsureTogglesInitialized();

        _tool = spawnedTool.GetComponent<WiringTool>();
        // Falls back to children when the spawned root has no WiringTool; with neither, the
        // toggles stay built but nothing is applied.
        if (!_tool) _tool = spawnedTool.GetComponentInChildren<WiringTool>();
        if (!_tool) return;

        ApplyVerbosityFromToggles();
    }

    private void ApplyVerbosityFromToggles()
    {
        for (int i = 1; i < _flags.Length; i++)
        {
            _tool.SetVerbosity(_flags[i], _toggles[i].isOn);
        }
    }
}
