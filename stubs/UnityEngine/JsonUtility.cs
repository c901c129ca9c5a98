// Stands in for the Unity engine's JsonUtility, handing on to Newtonsoft.Json with the engine's serialization rules.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly IContractResolver Resolver = new UnityFieldResolver();

        /// <summary>
        /// Null fields are written as JSON null here, while the engine's serializer has no null for
        /// serializable classes, arrays or lists and writes an empty or default value for them
        /// instead.
        /// </summary>
        private static readonly JsonSerializerSettings WriteSettings = new JsonSerializerSettings
        {
            ContractResolver = Resolver,
        };

        // Null values and members the type lacks keep the field's value; lists are replaced, not appended to.
        private static readonly JsonSerializerSettings ReadSettings = new JsonSerializerSettings
        {
            ContractResolver = Resolver,
            NullValueHandling = NullValueHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
        };

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
                return string.Empty;
            var text = new StringWriter();
            using (var writer = new JsonTextWriter(text) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
                JsonSerializer.Create(WriteSettings).Serialize(writer, obj);
            return text.ToString();
        }

        public static T FromJson<T>(string json) => string.IsNullOrEmpty(json) ? default : (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
                return null;
            if (!IsObjectType(type))
                throw new ArgumentException("JSON must represent an object type.");
            if (typeof(UnityEngine.Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            try
            {
                return JsonConvert.DeserializeObject(json, type, ReadSettings);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json))
                return;
            if (objectToOverwrite == null)
                throw new ArgumentNullException(nameof(objectToOverwrite));
            try
            {
                JsonConvert.PopulateObject(json, objectToOverwrite, ReadSettings);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        private static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        private static bool IsObjectType(Type t) => !t.IsArray && !IsList(t) && !t.IsPrimitive && !t.IsEnum && t != typeof(string);

        // What the engine serializes in a field: primitives, enums, strings, its own value types, [Serializable]
        // classes and structs, and one-level arrays and lists of these. Not engine objects (written as instance ids
        // by the engine, skipped here), delegates, dictionaries or other framework types.
        private static bool IsSerializable(Type t)
        {
            if (t.IsArray || IsList(t))
            {
                var element = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                return (!t.IsArray || t.GetArrayRank() == 1) && !element.IsArray && !IsList(element) && IsSerializable(element);
            }
            if (t.IsPrimitive || t.IsEnum || t == typeof(string))
                return true;
            if (typeof(UnityEngine.Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface)
                return false;
            string ns = t.Namespace ?? string.Empty;
            if (ns.StartsWith("UnityEngine"))
                return true;
            return t.IsDefined(typeof(SerializableAttribute), false) && !ns.StartsWith("System") && !ns.StartsWith("Newtonsoft");
        }

        private sealed class UnityFieldResolver : DefaultContractResolver
        {
            // Instance fields, base classes' first: public ones and [SerializeField] ones, not [NonSerialized] or
            // readonly, of a serializable type. Properties never. The engine's own classes add none.
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                for (var t = objectType; t != null && t != typeof(object); t = t.BaseType)
                {
                    if (typeof(UnityEngine.Object).IsAssignableFrom(t) && t.Assembly == typeof(UnityEngine.Object).Assembly)
                        break;
                    var declared = new List<MemberInfo>();
                    foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // Only fields pass this test, so an engine type that keeps its data in
                        // private fields without [SerializeField] comes out as an empty object and
                        // reads nothing back. This program's AnimationCurve, Gradient and Bounds
                        // are such types. The engine's JsonUtility writes their data.
                        if ((field.IsPublic || field.IsDefined(typeof(SerializeField), false))
                            && !field.IsDefined(typeof(NonSerializedAttribute), false) && !field.IsInitOnly && IsSerializable(field.FieldType))
                            declared.Add(field);
                    }
                    members.InsertRange(0, declared);
                }
                return members;
            }

            // The engine names a field by its own name and reads no Json.NET attributes.
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.PropertyName = member.Name;
                property.Readable = true;
                property.Writable = true;
                property.Ignored = false;
                property.Converter = null;
                property.ItemConverter = null;
                property.Required = Required.Default;
                property.DefaultValueHandling = null;
                property.NullValueHandling = null;
                return property;
            }

            protected override JsonContract CreateContract(Type objectType)
            {
                var contract = base.CreateContract(objectType);
                contract.Converter = null;
                return contract;
            }
        }
    }
}
