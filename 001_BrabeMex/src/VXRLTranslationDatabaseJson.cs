/*
 * Converts a VXRLTranslationDatabase asset to and from a Newtonsoft JSON contract. FromDatabase
 * normalizes the source asset first, then copies its languages and entries into nested DTOs,
 * skipping null items. ToDatabase does the reverse: it builds a fresh asset, hands over the
 * revision metadata and normalizes last. Language IDs go through ResolveLanguageId in both
 * directions, including inside LanguageIdJsonConverter, which also accepts numeric JSON tokens.
 * Output leaves out default flags, empty arrays, blank notes and the legacy gptNote field, while
 * reading still accepts gptNote.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

/// <summary>
/// Newtonsoft-based JSON contract for translation database exchange.
/// </summary>
[Serializable]
public class VXRLTranslationDatabaseJson
{
	/// <summary>
	/// Kept as a string; it is only parsed in ShouldPreferRemoteOverBundled, where an empty or
	/// unparsable value counts as DateTime.MinValue.
	/// </summary>
	public string lastUpdatedUtc = string.Empty;
	public string contentFingerprint = string.Empty;
	public LanguageDefinitionJson defaultLanguage = new LanguageDefinitionJson();
	public LanguageDefinitionJson[] languages = Array.Empty<LanguageDefinitionJson>();
	public EntryJson[] entries = Array.Empty<EntryJson>();

	/// <summary>
	/// Each call builds fresh settings that FromJson and ToJson share; StringEnumConverter writes
	/// enums by name rather than number.
	/// </summary>
	public static JsonSerializerSettings GetSerializerSettings()
	{
		var settings = new JsonSerializerSettings
		{
			Formatting = Formatting.Indented
		};
		settings.Converters.Add(new StringEnumConverter());
		return settings;
	}

	public static string ToJson(VXRLTranslationDatabase database)
	{
		if (database == null)
			throw new ArgumentNullException(nameof(database));

		// Because this goes through FromDatabase, serializing runs NormalizeAll on the caller's
		// asset, so exporting also changes the asset.
		return JsonConvert.SerializeObject(FromDatabase(database), GetSerializerSettings());
	}

	public static byte[] ToJsonBytes(VXRLTranslationDatabase database)
	{
		// Encoding.UTF8.GetBytes emits no byte-order mark, so the bytes are the bare UTF-8 text.
		return Encoding.UTF8.GetBytes(ToJson(database));
	}

	public static VXRLTranslationDatabaseJson FromJson(string json)
	{
		if (string.IsNullOrWhiteSpace(json))
			throw new ArgumentException("Translation database JSON is empty.", nameof(json));

		var result = JsonConvert.DeserializeObject<VXRLTranslationDatabaseJson>(json, GetSerializerSettings());
		// The JSON literal null deserializes to a null object, and that case is raised as an error
		// instead of being returned.
		return result ?? throw new JsonSerializationException("Translation database JSON deserialized to null.");
	}

	public static VXRLTranslationDatabaseJson FromDatabase(VXRLTranslationDatabase database)
	{
		if (database == null)
			throw new ArgumentNullException(nameof(database));

		// Normalization runs before anything is read, so ContentFingerprint and the copied arrays
		// reflect the normalized state.
		database.NormalizeAll();
		return new VXRLTranslationDatabaseJson
		{
			lastUpdatedUtc = database.lastUpdatedUtc ?? string.Empty,
			contentFingerprint = database.ContentFingerprint,
			defaultLanguage = LanguageDefinitionJson.FromLanguage(database.defaultLanguage),
			languages = (database.languages ?? Array.Empty<VXRLTranslationDatabase.LanguageDefinition>())
				.Where(language => language != null)
				.Select(LanguageDefinitionJson.FromLanguage)
				.ToArray(),
			entries = (database.entries ?? Array.Empty<VXRLTranslationDatabase.Entry>())
				.Where(entry => entry != null)
				.Select(EntryJson.FromEntry)
				.ToArray()
		};
	}

	public VXRLTranslationDatabase ToDatabase()
	{
		var database = ScriptableObject.CreateInstance<VXRLTranslationDatabase>();
		// A missing defaultLanguage becomes an empty LanguageDefinition instead of null.
		database.defaultLanguage = defaultLanguage?.ToLanguage() ?? new VXRLTranslationDatabase.LanguageDefinition();
		database.languages = (languages ?? Array.Empty<LanguageDefinitionJson>())
			.Where(language => language != null)
			.Select(language => language.ToLanguage())
			.ToArray();
		database.entries = (entries ?? Array.Empty<EntryJson>())
			.Where(entry => entry != null)
			.Select(entry => entry.ToEntry())
			.ToArray();
		// The fingerprint and timestamp are passed on exactly as read from the JSON, before
		// NormalizeAll runs.
		database.ApplyRevisionMetadata(contentFingerprint, lastUpdatedUtc);
		database.NormalizeAll();
		return database;
	}

	/// <summary>
	/// Prefer the remote database when it is a genuinely different revision and newer than the bundled one.
	/// If both sides fingerprint identical, the bundle is already current.
	/// </summary>
	public static bool ShouldPreferRemoteOverBundled(
		string bundledLastUpdatedUtc,
		string bundledContentFingerprint,
		string remoteLastUpdatedUtc,
		string remoteContentFingerprint)
	{
		// Matching fingerprints settle the result whatever the timestamps. An empty bundled
		// fingerprint skips this test, so two empty fingerprints do not count as identical.
		if (!string.IsNullOrEmpty(bundledContentFingerprint) &&
			bundledContentFingerprint == remoteContentFingerprint)
		{
			return false;
		}

		var bundled = ParseUtcTimestamp(bundledLastUpdatedUtc);
		var remote = ParseUtcTimestamp(remoteLastUpdatedUtc);
		// The comparison is strict, so equal timestamps give false. An unparsable bundled value
		// (MinValue) loses to any parsable remote value, and two unparsable values give false.
		return remote > bundled;
	}

	private static DateTime ParseUtcTimestamp(string value)
	{
		if (string.IsNullOrWhiteSpace(value))
			return DateTime.MinValue;

		// RoundtripKind keeps a trailing Z as Utc and an offset as Local. Text without zone
		// information stays Unspecified, and ToUniversalTime then treats it as local time.
		if (!DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var parsed))
			return DateTime.MinValue;

		return parsed.ToUniversalTime();
	}

	[Serializable]
	public class LanguageDefinitionJson
	{
		public string id = string.Empty;
		public string name = string.Empty;
		/// <summary>
		/// DefaultValueHandling.Ignore leaves hide, isRTL and farsi out when they are false. The
		/// DefaultValue(true) flags below are written only when false, and when they are absent on
		/// read the true initializers stand.
		/// </summary>
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public bool hide;
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public bool isRTL;
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		[DefaultValue(true)]
		public bool preserveNumbers = true;
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		[DefaultValue(true)]
		public bool fixTags = true;
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public bool farsi;

		public static LanguageDefinitionJson FromLanguage(VXRLTranslationDatabase.LanguageDefinition language)
		{
			// A null language yields empty id and name, false hide, isRTL and farsi, and true for
			// preserveNumbers and fixTags, matching the field defaults.
			return new LanguageDefinitionJson
			{
				id = language?.id ?? string.Empty,
				name = language?.name ?? string.Empty,
				hide = language != null && language.hide,
				isRTL = language != null && language.isRTL,
				farsi = language != null && language.farsi,
				preserveNumbers = language == null || language.preserveNumbers,
				fixTags = language == null || language.fixTags
			};
		}

		public VXRLTranslationDatabase.LanguageDefinition ToLanguage()
		{
			return new VXRLTranslationDatabase.LanguageDefinition
			{
				id = id ?? string.Empty,
				name = name ?? string.Empty,
				hide = hide,
				isRTL = isRTL,
				farsi = farsi,
				preserveNumbers = preserveNumbers,
				fixTags = fixTags
			};
		}
	}

	[Serializable]
	public class EntryJson
	{
		public string key = string.Empty;
		/// <summary>
		/// FromEntry turns empty arrays into null, so both null and empty alias lists are left out
		/// of the output.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string[] aliasKeys;
		[JsonProperty("aiNote", NullValueHandling = NullValueHandling.Ignore)]
		public string aiNote;
		/// <summary>Legacy on-disk field name from before the AI rename.</summary>
		[JsonProperty("gptNote")]
		private string gptNoteLegacy
		{
			get => null;
			set
			{
				// Fills aiNote only while it is still empty. If aiNote comes before gptNote in the
				// JSON, gptNote is ignored; if it comes after, the aiNote value overwrites it. The
				// getter returns null and ShouldSerializeGptNoteLegacy is false, so this name is
				// never written.
				if (string.IsNullOrEmpty(aiNote) && !string.IsNullOrEmpty(value))
					aiNote = value;
			}
		}

		public bool ShouldSerializeAliasKeys()
		{
			return aliasKeys != null && aliasKeys.Length > 0;
		}

		public bool ShouldSerializeAiNote()
		{
			// Whitespace-only notes are left out, matching FromEntry, which exports them as null.
			return !string.IsNullOrWhiteSpace(aiNote);
		}

		/// <summary>Never write the legacy field.</summary>
		public bool ShouldSerializeGptNoteLegacy()
		{
			return false;
		}

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string[] suppressedDuplicateEnglishKeys;
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string[] suppressedIdenticalToDefaultLanguageIds;
		/// <summary>
		/// Always written, even when empty, unlike the optional arrays around it.
		/// </summary>
		public LanguageStringJson[] translations = Array.Empty<LanguageStringJson>();

		public static EntryJson FromEntry(VXRLTranslationDatabase.Entry entry)
		{
			if (entry == null)
				return new EntryJson();

			// ToArray copies the arrays so the DTO does not share them with the asset's entry.
			var exportAliasKeys = entry.aliasKeys != null && entry.aliasKeys.Length > 0
				? entry.aliasKeys.ToArray()
				: null;
			var exportAiNote = string.IsNullOrWhiteSpace(entry.aiNote) ? null : entry.aiNote;

			return new EntryJson
			{
				key = entry.key ?? string.Empty,
				aliasKeys = exportAliasKeys,
				aiNote = exportAiNote,
				translations = (entry.translations ?? Array.Empty<VXRLTranslationDatabase.LanguageString>())
					.Where(t => t != null && !string.IsNullOrEmpty(t.text))
					.Select(LanguageStringJson.FromLanguageString)
					.ToArray(),
				suppressedDuplicateEnglishKeys = entry.suppressedDuplicateEnglishKeys != null && entry.suppressedDuplicateEnglishKeys.Length > 0
					? entry.suppressedDuplicateEnglishKeys.ToArray()
					: null,
				suppressedIdenticalToDefaultLanguageIds = entry.suppressedIdenticalToDefaultLanguageIds != null && entry.suppressedIdenticalToDefaultLanguageIds.Length > 0
					? entry.suppressedIdenticalToDefaultLanguageIds.ToArray()
					: null
			};
		}

		public VXRLTranslationDatabase.Entry ToEntry()
		{
			// this. separates the field from the local list of the same name declared below.
			var source = this.translations ?? Array.Empty<LanguageStringJson>();
			var translations = new System.Collections.Generic.List<VXRLTranslationDatabase.LanguageString>(source.Length);
			var explicitSuppressedIds = new System.Collections.Generic.List<string>();
			var seenSuppressedIds = new System.Collections.Generic.HashSet<string>(StringComparer.Ordinal);

			// Explicit IDs go in first, which keeps their order; per-translation flags are
			// appended afterwards. The shared HashSet drops repeats by resolved ID, so an ID that
			// is listed and also flagged on its translation appears once.
			if (suppressedIdenticalToDefaultLanguageIds != null)
			{
				foreach (var suppressedLanguageId in suppressedIdenticalToDefaultLanguageIds)
					AddSuppressedLanguageId(explicitSuppressedIds, seenSuppressedIds, suppressedLanguageId);
			}

			foreach (var item in source)
			{
				if (item == null)
					continue;

				// Unlike FromEntry, this keeps translations with empty text, storing an empty
				// string.
				translations.Add(new VXRLTranslationDatabase.LanguageString
				{
					language = VXRLTranslationDatabase.ResolveLanguageId(item.language),
					text = item.text ?? string.Empty
				});

				// This per-translation flag is only read: LanguageStringJson never writes it, so
				// on import it is folded into the entry-level suppression list.
				if (item.suppressIdenticalToEnglish)
					AddSuppressedLanguageId(explicitSuppressedIds, seenSuppressedIds, item.language);
			}

			return new VXRLTranslationDatabase.Entry
			{
				key = key ?? string.Empty,
				aliasKeys = aliasKeys?.ToArray() ?? Array.Empty<string>(),
				aiNote = aiNote ?? string.Empty,
				suppressedDuplicateEnglishKeys = suppressedDuplicateEnglishKeys?.ToArray() ?? Array.Empty<string>(),
				suppressedIdenticalToDefaultLanguageIds = explicitSuppressedIds.ToArray(),
				translations = translations.ToArray()
			};
		}

		private static void AddSuppressedLanguageId(
			System.Collections.Generic.List<string> suppressedLanguageIds,
			System.Collections.Generic.HashSet<string> seenSuppressedIds,
			string languageId)
		{
			var resolvedLanguageId = VXRLTranslationDatabase.ResolveLanguageId(languageId);
			// IDs that resolve to empty are dropped. HashSet.Add returns false on a repeat, so
			// each resolved ID is added once.
			if (string.IsNullOrEmpty(resolvedLanguageId) || !seenSuppressedIds.Add(resolvedLanguageId))
				return;

			suppressedLanguageIds.Add(resolvedLanguageId);
		}
	}

	[Serializable]
	public class LanguageStringJson
	{
		public bool ShouldSerializeText()
		{
			// Empty text is left out; when text is absent on read, the empty-string initializer
			// stands.
			return !string.IsNullOrEmpty(text);
		}

		public bool ShouldSerializeSuppressIdenticalToEnglish()
		{
			// The flag is never written, whatever its value.
			return false;
		}

		[JsonConverter(typeof(LanguageIdJsonConverter))]
		public string language = string.Empty;
		public string text = string.Empty;
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public bool suppressIdenticalToEnglish;

		public static LanguageStringJson FromLanguageString(VXRLTranslationDatabase.LanguageString languageString)
		{
			return new LanguageStringJson
			{
				language = VXRLTranslationDatabase.ResolveLanguageId(languageString.language),
				text = languageString.text ?? string.Empty
			};
		}
	}

	internal sealed class LanguageIdJsonConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(string);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
				return string.Empty;

			// Numeric tokens become invariant-culture strings before resolving; the integer 3
			// becomes "3".
			if (reader.TokenType == JsonToken.Integer || reader.TokenType == JsonToken.Float)
				return VXRLTranslationDatabase.ResolveLanguageId(Convert.ToString(reader.Value, CultureInfo.InvariantCulture));

			if (reader.TokenType == JsonToken.String)
				return VXRLTranslationDatabase.ResolveLanguageId(reader.Value as string);

			// Any other token type, such as an object, array or boolean, fails the whole
			// deserialization.
			throw new JsonSerializationException($"Unexpected token {reader.TokenType} for language ID.");
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			// A non-string value reaches ResolveLanguageId as null.
			writer.WriteValue(VXRLTranslationDatabase.ResolveLanguageId(value as string));
		}
	}
}
