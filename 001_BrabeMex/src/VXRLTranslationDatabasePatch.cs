/*
 * Merges a partial JSON patch into a VXRLTranslationDatabase in two passes. Evaluate matches each
 * patch entry against the asset's entries by key and each translation against the known language
 * IDs, counting changes and collecting sample lines in an ApplyPreview; with apply set it also
 * writes them. Apply runs a dry pass first and writes nothing if any unknown key, unknown language
 * or duplicate key turns up. Only then does it rerun Evaluate with writing on and normalize the
 * asset. Preview runs only the dry pass.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Partial translation patch: only listed keys are touched. Unknown keys or languages abort the merge.
/// </summary>
[Serializable]
public class VXRLTranslationDatabasePatch
{
	public string description = string.Empty;
	public EntryPatch[] entries = Array.Empty<EntryPatch>();

	[Serializable]
	public class EntryPatch
	{
		public string key = string.Empty;
		public LanguageStringPatch[] translations = Array.Empty<LanguageStringPatch>();
		/// <summary>
		/// AI research / context notes for humans and tooling.
		/// <c>null</c> means "field was absent in patch JSON — leave existing value untouched".
		/// Set or clear entries must include <c>aiNote</c> (use <c>""</c> to erase).
		/// </summary>
		[JsonProperty("aiNote", NullValueHandling = NullValueHandling.Include)]
		[DefaultValue(null)]
		public string aiNote;
		/// <summary>Legacy on-disk patch field; import-only, never written.</summary>
		[JsonProperty("gptNote")]
		private string gptNoteLegacy
		{
			get => null;
			set
			{
				// Unlike the full database contract, an aiNote of "" counts as set here, so
				// gptNote fills only a note that is still null.
				if (aiNote == null && value != null)
					aiNote = value;
			}
		}

		/// <summary>
		/// Include in the attribute does not override this: a null note is never written, and only
		/// a set note, even "", appears.
		/// </summary>
		public bool ShouldSerializeAiNote()
		{
			return aiNote != null;
		}

		public bool ShouldSerializeGptNoteLegacy()
		{
			return false;
		}
	}

	[Serializable]
	public class LanguageStringPatch
	{
		[JsonConverter(typeof(VXRLTranslationDatabaseJson.LanguageIdJsonConverter))]
		public string language = string.Empty;
		public string text = string.Empty;
	}

	/// <summary>
	/// Evaluate fills this and clears it at the start of every run, so Apply can reuse one instance
	/// for both passes.
	/// </summary>
	public class ApplyPreview
	{
		public readonly List<string> UnknownKeys = new List<string>();
		public readonly List<string> UnknownLanguages = new List<string>();
		public readonly List<string> DuplicateKeysInPatch = new List<string>();
		public readonly List<string> ChangeLines = new List<string>();
		public int KeysWithChanges;
		public int TranslationChanges;
		public int EnglishChanges;
		public int AiNoteChanges;
		public string PatchDescription = string.Empty;

		/// <summary>
		/// Any one of the three lists being non-empty makes Apply refuse the whole patch.
		/// </summary>
		public bool HasBlockingErrors => UnknownKeys.Count > 0 || UnknownLanguages.Count > 0 || DuplicateKeysInPatch.Count > 0;

		public string BuildSummary()
		{
			var builder = new StringBuilder();
			if (!string.IsNullOrEmpty(PatchDescription))
				builder.AppendLine("Patch: " + PatchDescription);
			// TranslationChanges counts language fields only. EnglishChanges is the part of it in
			// the default language, and aiNote edits are counted apart.
			builder.AppendLine($"Would change {TranslationChanges} translation field(s) " +
							   $"across {KeysWithChanges} key(s) " +
							   $"({EnglishChanges} English, {AiNoteChanges} aiNote).");

			if (UnknownKeys.Count > 0)
			{
				builder.AppendLine();
				builder.AppendLine($"Unknown keys ({UnknownKeys.Count}) — merge aborted if applied:");
				// Unknown keys are capped at 20 lines; unknown languages and duplicate keys are
				// listed in full.
				foreach (var key in UnknownKeys.Take(20))
					builder.AppendLine("  - " + key);
				if (UnknownKeys.Count > 20)
					builder.AppendLine($"  … and {UnknownKeys.Count - 20} more");
			}

			if (UnknownLanguages.Count > 0)
			{
				builder.AppendLine();
				builder.AppendLine($"Unknown languages ({UnknownLanguages.Count}):");
				foreach (var language in UnknownLanguages)
					builder.AppendLine("  - " + language);
			}

			if (DuplicateKeysInPatch.Count > 0)
			{
				builder.AppendLine();
				builder.AppendLine($"Duplicate keys in patch ({DuplicateKeysInPatch.Count}):");
				foreach (var key in DuplicateKeysInPatch)
					builder.AppendLine("  - " + key);
			}

			if (ChangeLines.Count > 0)
			{
				builder.AppendLine();
				builder.AppendLine("Sample changes:");
				// With 45 change lines, 40 are shown and then "… and 5 more".
				foreach (var line in ChangeLines.Take(40))
					builder.AppendLine("  " + line);
				if (ChangeLines.Count > 40)
					builder.AppendLine($"  … and {ChangeLines.Count - 40} more");
			}

			// TrimEnd removes the newline left by the last AppendLine.
			return builder.ToString().TrimEnd();
		}
	}

	public class ApplyResult
	{
		public bool Applied;
		public int KeysTouched;
		public int TranslationChanges;
		public int EnglishChanges;
		public int AiNoteChanges;
		public string Message = string.Empty;
	}

	public static JsonSerializerSettings GetSerializerSettings()
	{
		// With these settings an explicit JSON null for aiNote reads as null, the same as an
		// absent field, so both leave the note untouched.
		return new JsonSerializerSettings
		{
			Formatting = Formatting.Indented,
			NullValueHandling = NullValueHandling.Include,
			DefaultValueHandling = DefaultValueHandling.Include
		};
	}

	public static VXRLTranslationDatabasePatch FromJson(string json)
	{
		if (string.IsNullOrWhiteSpace(json))
			throw new ArgumentException("Translation patch JSON is empty.", nameof(json));

		var result = JsonConvert.DeserializeObject<VXRLTranslationDatabasePatch>(json, GetSerializerSettings());
		return result ?? throw new JsonSerializationException("Translation patch JSON deserialized to null.");
	}

	public string ToJson()
	{
		return JsonConvert.SerializeObject(this, GetSerializerSettings());
	}

	public ApplyPreview Preview(VXRLTranslationDatabase database)
	{
		if (database == null)
			throw new ArgumentNullException(nameof(database));

		var preview = new ApplyPreview { PatchDescription = description ?? string.Empty };
		Evaluate(database, preview, apply: false);
		return preview;
	}

	public ApplyResult Apply(VXRLTranslationDatabase database)
	{
		if (database == null)
			throw new ArgumentNullException(nameof(database));

		var preview = new ApplyPreview { PatchDescription = description ?? string.Empty };
		// The dry pass comes first so that a blocked patch leaves every entry unchanged, with no
		// partial merge.
		Evaluate(database, preview, apply: false);
		if (preview.HasBlockingErrors)
		{
			return new ApplyResult
			{
				Applied = false,
				Message = preview.BuildSummary()
			};
		}

		// Evaluate resets the preview, so the counts reported below come from this writing pass.
		Evaluate(database, preview, apply: true);
		database.NormalizeAll();
		return new ApplyResult
		{
			Applied = true,
			KeysTouched = preview.KeysWithChanges,
			TranslationChanges = preview.TranslationChanges,
			EnglishChanges = preview.EnglishChanges,
			AiNoteChanges = preview.AiNoteChanges,
			Message = $"Applied {preview.TranslationChanges} translation change(s) " +
					  $"across {preview.KeysWithChanges} key(s) " +
					  $"({preview.EnglishChanges} English, {preview.AiNoteChanges} aiNote)."
		};
	}

	private void Evaluate(VXRLTranslationDatabase database, ApplyPreview preview, bool apply)
	{
		// All counters and lists are reset so that a second run does not add to the first.
		preview.UnknownKeys.Clear();
		preview.UnknownLanguages.Clear();
		preview.DuplicateKeysInPatch.Clear();
		preview.ChangeLines.Clear();
		preview.KeysWithChanges = 0;
		preview.TranslationChanges = 0;
		preview.EnglishChanges = 0;
		preview.AiNoteChanges = 0;

		var knownLanguages = new HashSet<string>(database.GetAllLanguageIds() ?? Array.Empty<string>(), StringComparer.Ordinal);
		var entryLookup = new Dictionary<string, VXRLTranslationDatabase.Entry>(StringComparer.Ordinal);
		foreach (var entry in database.entries ?? Array.Empty<VXRLTranslationDatabase.Entry>())
		{
			// The first asset entry with a given key wins; later duplicates and empty keys cannot
			// be reached by a patch.
			if (entry != null && !string.IsNullOrEmpty(entry.key) && !entryLookup.ContainsKey(entry.key))
				entryLookup.Add(entry.key, entry);
		}

		var seenKeysInPatch = new HashSet<string>(StringComparer.Ordinal);
		var defaultId = database.GetDefaultLanguageId();

		foreach (var entryPatch in entries ?? Array.Empty<EntryPatch>())
		{
			// Null or keyless patch entries are skipped silently, not reported as errors.
			if (entryPatch == null || string.IsNullOrEmpty(entryPatch.key))
				continue;

			// The second and later occurrences of a key are recorded as duplicates and skipped;
			// the first occurrence is still evaluated.
			if (!seenKeysInPatch.Add(entryPatch.key))
			{
				preview.DuplicateKeysInPatch.Add(entryPatch.key);
				continue;
			}

			if (!entryLookup.TryGetValue(entryPatch.key, out var entry))
			{
				preview.UnknownKeys.Add(entryPatch.key);
				continue;
			}

			var keyTouched = false;

			// Partial update: null = untouched; non-null (including "") = set.
			if (entryPatch.aiNote != null)
			{
				var newAiNote = entryPatch.aiNote;
				// An existing null note compares as "", so patching "" over null counts nothing,
				// while "x" over null counts one aiNote change.
				if (!string.Equals(entry.aiNote ?? string.Empty, newAiNote, StringComparison.Ordinal))
				{
					preview.AiNoteChanges++;
					keyTouched = true;
					preview.ChangeLines.Add($"{entryPatch.key} aiNote: \"{Truncate(entry.aiNote)}\" → \"{Truncate(newAiNote)}\"");
					if (apply)
						entry.aiNote = newAiNote;
				}
			}

			foreach (var languagePatch in entryPatch.translations ?? Array.Empty<LanguageStringPatch>())
			{
				if (languagePatch == null)
					continue;

				var languageId = VXRLTranslationDatabase.ResolveLanguageId(languagePatch.language);
				// An unknown language skips only that translation; the entry's other languages are
				// still evaluated.
				if (string.IsNullOrEmpty(languageId) || !knownLanguages.Contains(languageId))
				{
					// Shows the raw patch text when resolution yields nothing, otherwise the
					// resolved ID, and lists each value once.
					var displayLanguage = string.IsNullOrEmpty(languageId) ? languagePatch.language : languageId;
					if (!preview.UnknownLanguages.Contains(displayLanguage))
						preview.UnknownLanguages.Add(displayLanguage);
					continue;
				}

				var newText = languagePatch.text ?? string.Empty;
				var currentText = VXRLTranslationDatabase.GetTranslationText(entry, languageId);
				// Identical text, compared ordinally, is neither counted nor written.
				if (string.Equals(currentText, newText, StringComparison.Ordinal))
					continue;

				preview.TranslationChanges++;
				keyTouched = true;
				if (string.Equals(languageId, defaultId, StringComparison.Ordinal))
					preview.EnglishChanges++;
				preview.ChangeLines.Add($"{entryPatch.key} [{languageId}]: \"{Truncate(currentText)}\" → \"{Truncate(newText)}\"");

				if (apply)
					database.SetTranslationText(entry, languageId, newText);
			}

			// A key counts once, however many of its fields changed.
			if (keyTouched)
				preview.KeysWithChanges++;
		}
	}

	private static string Truncate(string value, int max = 60)
	{
		if (value == null)
			value = string.Empty;
		// Line breaks are escaped first so that each change line stays on one line; the escape
		// adds a character before the length check.
		value = value.Replace("\r", "\\r").Replace("\n", "\\n");
		// For a 70-character value with the default max of 60, the result is the first 59
		// characters plus "…", 60 in all.
		return value.Length <= max ? value : value.Substring(0, max - 1) + "…";
	}
}
