/*
 * Deserializes a JSON object into a type by resolving each writable property through a path, so
 * flat properties can be filled from nested JSON; writing is left to the default serializer.
 */
using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class JsonPathConverter : JsonConverter
{
    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        JObject jo = JObject.Load(reader);
        // objectType needs a public parameterless constructor for Activator.CreateInstance.
        object targetObj = Activator.CreateInstance(objectType);

        foreach (PropertyInfo prop in objectType.GetRuntimeProperties().Where(p => p.CanRead && p.CanWrite))
        {
            JsonPropertyAttribute att = prop.GetCustomAttributes(true).OfType<JsonPropertyAttribute>().FirstOrDefault();

            // A JsonProperty name such as "main.temp" is used as a SelectToken path into nested
            // objects; without one, the property name is looked up at the top level. Missing or
            // null tokens leave the property at its default.
            string jsonPath = (att != null ? att.PropertyName : prop.Name);
            JToken token = jo.SelectToken(jsonPath);

            if (token != null && token.Type != JTokenType.Null)
            {
                object value = token.ToObject(prop.PropertyType, serializer);
                prop.SetValue(targetObj, value, null);
            }
        }
        return targetObj;
    }

    /// <summary>
    /// Returning false means the converter only runs where a JsonConverter attribute names it.
    /// </summary>
    public override bool CanConvert(Type objectType)
    {
        return false;
    }

    public override bool CanWrite { get { return false; } }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        throw new NotSupportedException();
    }
}
