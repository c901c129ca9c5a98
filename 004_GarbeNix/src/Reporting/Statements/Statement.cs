/*
 * Builds xAPI-style tracking statements and serializes them with Json.NET, which writes only the
 * fields marked JsonProperty. A private constructor fills the parts every statement shares: a new
 * GUID id, a round-trip timestamp, the verb and the context. The static factories then add the
 * object definition and, depending on the kind, a parent context and a result. Object and parent
 * IDs come from the StatementUtility extensions on IActivity.
 */
using System;
using System.Globalization;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarbeNix.Reporting.Statements
{
    /// <summary>
    /// Represents an activity to track.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class Statement
    {
        /// <summary>
        /// Same value as the path in StatementUtility and Constants.Paths.Reporting, but each is a
        /// separate literal.
        /// </summary>
        private const string Path = "https://xapi.vendor.example/";


        /// <summary>
        /// Key for every language map, name and description, that the factories write.
        /// </summary>
        internal const string Localization = "en-US";


        [JsonProperty("id")] private readonly string _id;


        [JsonProperty("timestamp")] private readonly string _timestamp;


        [JsonProperty("object")] private readonly JObject _object;


        [JsonProperty("context")] private readonly Serialization.Context _context;


        [JsonProperty("verb")] private readonly Serialization.Verb _verb;


        /// <summary>
        /// Not readonly because CreateForActivity assigns it after construction; CreateAction
        /// leaves it null.
        /// </summary>
        [JsonProperty("result")] private Result _result;


        /// <summary>
        /// The ID of this statement.
        /// </summary>
        public string Id => _id;


        /// <summary>
        /// The context of this statement.
        /// </summary>
        public IContext Context => _context;


        /// <summary>
        /// The result of this statement.
        /// </summary>
        public IResult Result => _result;


        /// <summary>
        /// The timestamp of this statement.
        /// </summary>
        public DateTime Timestamp => DateTime.Parse(_timestamp, null, DateTimeStyles.RoundtripKind);


        public IVerb Verb => _verb;


        [JsonConstructor]
        private Statement() { }


        private Statement(IVerb verb, DateTime timestamp)
        {
            _id = Guid.NewGuid().ToString();
            // RoundtripKind keeps the Kind, so a UTC time such as UtcNow is written with a
            // trailing Z and parses back as UTC in Timestamp.
            _timestamp = XmlConvert.ToString(timestamp, XmlDateTimeSerializationMode.RoundtripKind);
            _object = new JObject {{"objectType", "Activity"}};


            _verb = Serialization.Verb.Create(verb);
            _context = Serialization.Context.Create();
        }


        /// <summary>
        /// Create a new statement for a session that would have used a module. Eg. Moving around
        /// </summary>
        public static Statement CreateAction(IActivity activity, IVerb verb, string subject)
        {
            return CreateAction(activity, verb, DateTime.UtcNow, subject);
        }


        /// <summary>
        /// Create a new statement for a session that would have used a module. Eg. Moving around
        /// </summary>
        public static Statement CreateAction(IActivity activity, Verb verb, string subject)
        {
            // ToObject throws ArgumentOutOfRangeException for a value that is not a named Verb
            // member.
            return CreateAction(activity, verb.ToObject(), DateTime.UtcNow, subject);
        }


        internal static Statement CreateAction(IActivity activity, IVerb verb, DateTime timestamp, string subject)
        {
            // The nested initializer sets the id key on the JObject the constructor already made;
            // it does not replace the readonly field.
            var statement = new Statement(verb, timestamp)
            {
                _object = { ["id"] = activity.GetActionId() }
            };
            statement._object["definition"] = new JObject
            {
                ["type"] = $"{Path}activities/action",
                ["name"] = new JObject
                {
                    [Localization] = "Action"
                },
                ["description"] = new JObject
                {
                    [Localization] = subject
                }
            };


            // Each action ID is a fresh GUID, so this parent link to the activity's name-based ID
            // is what ties repeated actions together.
            statement._context.ContextActivities =
                new JObject { ["parent"] = new JArray { new JObject { ["id"] = activity.GetActivityId() } } };
            // Result: Unused
            return statement;
        }


        public static Statement CreateForActivity(IActivity activity, IResult result)
        {
            var statement = new Statement(activity.Verb, DateTime.UtcNow);


            // A null, empty or whitespace ParentId marks a top-level Session. For example,
            // ParentId "" gives type activities/session and no parent link, while any other value
            // gives activities/activity plus a parent entry.
            var isSubActivity = !string.IsNullOrWhiteSpace(activity.ParentId);
            var objectType = isSubActivity ? "Activity" : "Session";
            statement._object["id"] = activity.GetActivityId();
            statement._object["definition"] = new JObject
            {
                ["type"] = $"{Path}activities/{objectType.ToLower()}",
                ["name"] = new JObject
                {
                    [Localization] = objectType
                },
                ["description"] = new JObject
                {
                    [Localization] = activity.Name
                }
            };


            if (isSubActivity)
            {
                statement._context.ContextActivities =
                    new JObject { ["parent"] = new JArray { new JObject { ["id"] = activity.ParentId } } };
            }


            statement._result = new Result(result);
            return statement;
        }
    }
}
