/*
 * Clones a template button for each language in the translation database, then keeps the border on
 * whichever button matches the selected language. If the database isn't loaded at Start, a
 * coroutine waits for it, or for the session database to be resolved, before spawning. The
 * hidden-language flag is recorded when the buttons are built; before a reload, a changed flag
 * rebuilds the list unless a wait is still pending. Language changes made anywhere refresh the
 * highlight through OnLanguageChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VXRLMenuLanguageSelector : VXRLCallbacks
{
    [SerializeField] private VXRLMenuLanguageButton templateButton;
    [SerializeField] private bool enableHiddenLanguages;
    /// <summary>
    /// The flag value the current buttons were built with, compared on reload to notice a change.
    /// </summary>
    bool lastHiddenBool = false;

    private readonly List<VXRLMenuLanguageButton> spawnedButtons = new List<VXRLMenuLanguageButton>();

    /// <summary>
    /// Non-null while waiting for the database; OnBeforeReload skips rebuilding during that time.
    /// </summary>
    private Coroutine spawnWhenReadyCo;

    private void Start()
    {
        ResetAndSpawnButtons();
    }

    private void ResetAndSpawnButtons()
    {
        if (spawnedButtons.Count > 0)
        {
            foreach (var button in spawnedButtons)
            {
                Destroy(button.gameObject);
            }

            spawnedButtons.Clear();
        }

        // Recorded before spawning, so a later reload compares against the flag that was really
        // used.
        lastHiddenBool = enableHiddenLanguages;

        if (VXRLTranslationRuntimeData.Database != null)
        {
            SpawnButtons(enableHiddenLanguages);
            return;
        }

        spawnWhenReadyCo = StartCoroutine(SpawnWhenReady(enableHiddenLanguages));
    }

    private IEnumerator SpawnWhenReady(bool hiddenEnabled)
    {
        // The loop also ends when the session database is resolved but still null; SpawnButtons
        // then returns without spawning anything.
        while (VXRLTranslationRuntimeData.Database == null && !VXRLTranslationRuntimeData.SessionDatabaseResolved)
        {
            yield return null;
        }

        SpawnButtons(hiddenEnabled);
        spawnWhenReadyCo = null;
    }

    public override void OnLanguageChanged(string language)
    {
        RefreshSelection();
    }

    public override void OnBeforeReload()
    {
        base.OnBeforeReload();

        if (spawnWhenReadyCo != null)
        {
            return;
        }

        if (lastHiddenBool != enableHiddenLanguages)
        {
            ResetAndSpawnButtons();
            return;
        }
    }

    public void SelectLanguage(string languageId)
    {
        if (VXRLTranslationHandler.Instance)
        {
            VXRLTranslationHandler.Instance.SetLanguage(languageId);
        }

        RefreshSelection();
    }

    private void SpawnButtons(bool hiddenEnabled)
    {
        if (!templateButton)
        {
            return;
        }

        var database = VXRLTranslationRuntimeData.Database;
        if (database == null)
        {
            return;
        }

        Transform parent = templateButton.transform.parent;
        // The ordinal set makes an id listed twice, or both as the default and in languages, get
        // only one button; the default language always spawns first.
        var seen = new HashSet<string>(StringComparer.Ordinal);

        SpawnLanguage(database.defaultLanguage, parent, seen, hiddenEnabled);
        if (database.languages != null)
        {
            foreach (var lang in database.languages)
            {
                SpawnLanguage(lang, parent, seen, hiddenEnabled);
            }
        }

        // The template is hidden after cloning, which is why each clone is activated on its own.
        templateButton.gameObject.SetActive(false);

        RefreshSelection();
    }

    private void SpawnLanguage(VXRLTranslationDatabase.LanguageDefinition language, Transform parent, HashSet<string> seen, bool hiddenEnabled)
    {
        // Skips null entries, empty ids, and hidden languages unless hidden ones are enabled.
        if (language == null || ((!hiddenEnabled && language.hide) || string.IsNullOrEmpty(language.id)))
        {
            return;
        }

        if (!seen.Add(language.id))
        {
            return;
        }

        var button = Instantiate(templateButton, parent);
        button.gameObject.SetActive(true);
        button.Initialize(this, language);
        spawnedButtons.Add(button);
    }

    private void RefreshSelection()
    {
        string selected = VXRLTranslationHandler.SelectedLanguage;
        for (int i = 0; i < spawnedButtons.Count; i++)
        {
            var button = spawnedButtons[i];
            if (button)
            {
                // Ids must match exactly, case included; buttons that have been destroyed are
                // skipped.
                button.SetSelected(string.Equals(button.LanguageId, selected, StringComparison.Ordinal));
            }
        }
    }
}
