/*
 * Holds one reportable home-visit item and its flags, and builds a translation key from its title.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;

[CreateAssetMenu(fileName = nameof(ReportableEntrySO), menuName = "Home Visit/" + nameof(ReportableEntrySO))]
public class ReportableEntrySO : ScriptableObject
{
    public bool isCorrect;
    public bool isPositiveElement;
    public bool isAdultCase;
    public bool isReported;
    public Sprite sprite;
    public string title;
    public string translationKey;

    [SerializeField, HideInInspector]
    private string lastGeneratedTranslationKey = null;

    public string GetTranslationKey()
    {
        if (string.IsNullOrWhiteSpace(title)) return string.Empty;

        // lowercase, strip non-alphanumerics, spaces → underscores
        var sanitized = title.Trim().ToLowerInvariant();
        // Each run of characters other than lowercase letters and digits becomes one underscore,
        // and edge underscores are trimmed: "Dirty Dishes!" gives "home_visit_dirty_dishes".
        sanitized = Regex.Replace(sanitized, @"[^a-z0-9]+", "_");
        sanitized = sanitized.Trim('_');

        // prefix for namespacing
        return "home_visit_" + sanitized;
    }
}
