using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// The strict JSON schema of a LessonAnalysis, built from the [JsonProperty] members of its classes
/// so that those classes stay the one description of the answer: every member is required and no
/// other is allowed; a string that the class leaves null may be null.
/// </summary>
public static class LessonAnalysisSchemaFactory
{
    public static JObject CreateStrictSchema()
    {
        return ObjectSchema(typeof(LessonAnalysis));
    }

    private static JObject ObjectSchema(Type type)
    {
        object defaults = Activator.CreateInstance(type);
        JObject properties = new JObject();
        JArray required = new JArray();
        foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            JsonPropertyAttribute json = property.GetCustomAttribute<JsonPropertyAttribute>();
            if (json == null) continue;
            JObject schema = Schema(property.PropertyType);
            if (property.PropertyType == typeof(string) && property.GetValue(defaults) == null)
            {
                schema["type"] = new JArray("string", "null");
            }
            properties[json.PropertyName] = schema;
            required.Add(json.PropertyName);
        }
        return new JObject
        {
            ["type"] = "object",
            ["properties"] = properties,
            ["required"] = required,
            ["additionalProperties"] = false
        };
    }

    private static JObject Schema(Type type)
    {
        if (type == typeof(string)) return new JObject { ["type"] = "string" };
        if (type == typeof(bool)) return new JObject { ["type"] = "boolean" };
        if (type == typeof(int) || type == typeof(long)) return new JObject { ["type"] = "integer" };
        if (type == typeof(float) || type == typeof(double)) return new JObject { ["type"] = "number" };
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
        {
            return new JObject { ["type"] = "array", ["items"] = Schema(type.GetGenericArguments()[0]) };
        }
        return ObjectSchema(type);
    }
}
