/*
 * Turns statements into the JSON body for the platform's statements endpoint and back again.
 * ToJson wraps a list in a StatementBundle, so the output has the shape {"statements":[...]}, and
 * leaves out null members. GetStatements reads that same shape from a response. SerializeActivity
 * builds an activity's JSON by hand and calls itself for each child. The nested Verb and Context
 * types map their private fields straight to xAPI member names.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GarbeNix.Reporting.Statements;
using UnityEngine;

namespace GarbeNix.Reporting
{
	internal static class Serialization
	{
		/// <summary>
		/// Ignoring nulls is what drops the members of Result and Score whose include flag is off,
		/// because their getters return null in that case.
		/// </summary>
		private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

		/// <summary>
		/// PorticoReporting passes its Statement[] here; an array converts to IReadOnlyList, so one
		/// call serializes the whole batch as one bundle.
		/// </summary>
		internal static string ToJson(this IReadOnlyList<Statement> statements) => JsonConvert.SerializeObject(new StatementBundle(statements), SerializerSettings);

		internal static JObject SerializeActivity(IActivity activity)
		{
			// A module is labelled "Session" and any other activity "Activity"; the lowercased
			// label ends the definition type and also serves as its en-US name, while the
			// activity's own Name becomes the description.
			var type = activity is IModule ? "Session" : "Activity";

			var activityData = new JObject
			{
				{ "id", StatementUtility.GetActivityId(activity) },
				{
					"definition", new JObject
					{
						["type"] = "https://xapi.vendor.example/activities/" + type.ToLower(),
						["name"] = new JObject { ["en-US"] = type },
						["description"] = new JObject { ["en-US"] = activity.Name }
					}
				},
				{
					"verb", new JObject
					{
						{ "id", activity.Verb.Id },
						{ "display", new JObject { { "en-US", activity.Verb.Name } } }
					}
				},
			};

			// Null Children writes no "children" key at all, but an empty list writes an empty
			// array; each child goes through this same method, so grandchildren nest the same way.
			if (activity.Children is not null)
			{
				var children = new JArray();

				foreach (var child in activity.Children)
				{
					children.Add(SerializeActivity(child));
				}

				activityData.Add("children", children);
			}

			return activityData;
		}

		internal static IReadOnlyList<Statement> GetStatements(string json)
		{
			try
			{
				// If the body is the literal null, DeserializeObject returns null and reading
				// .Statements throws; that exception, like any parse error, is caught below and
				// the caller gets null.
				return JsonConvert.DeserializeObject<StatementBundle>(json).Statements;
			}
			catch (Exception e)
			{
				Log.ErrorFormat("Failed to retrieve statements, an exception occurred when parsing the response. {0}", e.Message);
				return null;
			}
		}

		/// <summary>
		/// OptIn means only members marked [JsonProperty] are read or written.
		/// </summary>
		[JsonObject(MemberSerialization.OptIn)]
		private sealed class StatementBundle
		{
			[JsonProperty("statements")]
			public readonly IReadOnlyList<Statement> Statements;

			/// <summary>
			/// Json.NET builds the bundle through this constructor when it reads a response, then
			/// fills Statements from the "statements" key.
			/// </summary>
			[JsonConstructor]
			// ReSharper disable once UnusedMember.Local
			private StatementBundle() { }

			public StatementBundle(Statement statement)
			{
				Statements = new[] { statement };
			}

			public StatementBundle(IReadOnlyList<Statement> statements)
			{
				Statements = statements;
			}
		}

		/// <summary>
		/// This is the xAPI verb shape: an id plus a language map. Name reads only the "en-US" key,
		/// and Create returns null for a null verb.
		/// </summary>
		[JsonObject(MemberSerialization.OptIn)]
		internal sealed class Verb : IVerb
		{
			[JsonProperty("id")]
			private string _id;

			[JsonProperty("display")]
			private Dictionary<string, string> _display;

			public string Id => _id;

			public string Name => _display["en-US"];

			public static Verb Create(IVerb verb)
			{
				return verb == null
					? null
					: new Verb
					{
						_id = verb.Id,
						_display = new Dictionary<string, string> {
							{ "en-US", verb.Name }
						}
					};
			}
		}

		/// <summary>
		/// Revision and platform come from Unity's Application at the moment Create runs.
		/// </summary>
		[JsonObject(MemberSerialization.OptIn)]
		internal sealed class Context : IContext
		{
			[JsonProperty("revision")]
			private string _revision;

			[JsonProperty("platform")]
			private string _platform;

			[JsonProperty("extensions")]
			private JObject _extensions;

			[JsonProperty("contextActivities")]
			private JObject _contextActivities;


			public string Revision => _revision;

			public string Platform => _platform;

			internal JObject ContextActivities { get => _contextActivities; set => _contextActivities = value; }

			public static Context Create()
			{
				return new Context
				{
					_revision = Application.version,
					_platform = Application.platform.ToString(),
				};
			}

			internal void AddExtension(string key, JToken extension)
			{
				// The map is created only on first use, so a context with no extensions serializes
				// without an "extensions" key.
				_extensions ??= new JObject();

				// Adding an existing key replaces its value rather than adding a second entry.
				_extensions[key] = extension;
			}
		}
	}
}
