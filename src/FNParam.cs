/*
 * Keeps call parameters as named strings, with a side map of objects that lives only in memory.
 * fromJson reads the top-level members of a JSON object into the string map, keeping non-string
 * values as their raw JSON text. It then copies matching entries into any writable public string
 * properties a subclass declares. toJson works the other way: it lays those properties over a copy
 * of the map and serializes the result. FNParam adds implicit conversions to and from JSON text,
 * plus parseList for arrays. PlatformInfo is one such subclass, and its single property travels in
 * the JSON under its own name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace CYRARIX
{
    /// <summary>
    /// A string map in the order of its keys, plus a map of objects that never goes into JSON.
    /// A subclass's own public string properties are written to and read from JSON too.
    /// </summary>
    public class FNEntity
    {
        private static readonly JsonSerializerOptions JSON_OPTIONS = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        /// <summary>
        /// getDictionary hands out this very instance, so a caller that changes the returned map
        /// changes the entity.
        /// </summary>
        private readonly Dictionary<String, String> _strings = new Dictionary<String, String>();
        /// <summary>
        /// from copies the references held here, not the objects they point to.
        /// </summary>
        private readonly Dictionary<String, object> _objects = new Dictionary<String, object>();

        /// <summary>
        /// Reading a missing key, or using a null key, gives null; writing with a null key is
        /// silently ignored.
        /// </summary>
        public String this[String key]
        {
            get { return get(key); }
            set { put(key, value); }
        }

        public String get(String key)
        {
            String value;
            return key != null && _strings.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>
        /// For example, a stored "42" read as get&lt;int&gt;("n", 0) gives 42, while a stored "abc"
        /// gives 0.
        /// </summary>
        public T get<T>(String key, T def)
        {
            return ParseValue(get(key), def);
        }

        // string, int, long or bool ("true"/"false"/"1"/"0"); def when empty or unparsable
        internal static T ParseValue<T>(String value, T def)
        {
            if (String.IsNullOrEmpty(value))
            {
                return def;
            }
            Type type = typeof(T);
            if (type == typeof(String))
            {
                // A string comes back untouched, without trimming.
                return (T)(object)value;
            }
            if (type == typeof(int))
            {
                int i;
                // A value that does not fit, such as "3000000000" read as int, fails TryParse and
                // gives def; read it as long instead.
                return int.TryParse(value, out i) ? (T)(object)i : def;
            }
            if (type == typeof(long))
            {
                long l;
                return long.TryParse(value, out l) ? (T)(object)l : def;
            }
            if (type == typeof(bool))
            {
                // The text is trimmed and lowercased, so " TRUE " gives true; anything else, such
                // as "yes", falls through to def.
                String lower = value.Trim().ToLowerInvariant();
                if (lower == "true" || lower == "1") return (T)(object)true;
                if (lower == "false" || lower == "0") return (T)(object)false;
            }
            // Any other T, such as double, always gives def.
            return def;
        }

        public void put(String key, String value)
        {
            if (key != null)
            {
                // A null value is stored as an entry, and toJson then writes it as JSON null.
                _strings[key] = value;
            }
        }

        public object getObj(String key)
        {
            object value;
            return key != null && _objects.TryGetValue(key, out value) ? value : null;
        }

        public void putObj(String key, object value)
        {
            if (key != null)
            {
                _objects[key] = value;
            }
        }

        /// <summary>
        /// Merges rather than replaces: other's entries overwrite keys of the same name here, and
        /// keys only found here stay. A subclass property set directly on other, without put, is
        /// not in its map and so is not carried over.
        /// </summary>
        public void from(FNEntity other)
        {
            if (other == null)
            {
                return;
            }
            foreach (var item in other._strings)
            {
                _strings[item.Key] = item.Value;
            }
            foreach (var item in other._objects)
            {
                _objects[item.Key] = item.Value;
            }
        }

        public Dictionary<String, String> getDictionary()
        {
            return _strings;
        }

        public void fromJson(String json)
        {
            if (String.IsNullOrEmpty(json))
            {
                return;
            }
            try
            {
                // Parse reads the whole text before the loop runs, so bad JSON leaves the map and
                // the properties entirely unchanged.
                using (JsonDocument doc = JsonDocument.Parse(json))
                {
                    // A root that is an array, a number or a string is ignored in the same way.
                    if (doc.RootElement.ValueKind != JsonValueKind.Object)
                    {
                        return;
                    }
                    foreach (JsonProperty item in doc.RootElement.EnumerateObject())
                    {
                        // Keys missing from the JSON are kept. Nested values are stored as text,
                        // so {"a":{"b":1}} stores the text {"b":1} under "a", and a JSON null
                        // stores null.
                        _strings[item.Name] = JsonText(item.Value);
                    }
                }
            }
            catch (JsonException)
            {
                return;
            }
            // Properties are filled from the whole map, so a key put before this call also lands
            // in a property of the same name. The key must match the property name exactly, case
            // included.
            foreach (PropertyInfo property in OwnProperties())
            {
                String value;
                if (property.CanWrite && _strings.TryGetValue(property.Name, out value))
                {
                    property.SetValue(this, value);
                }
            }
        }

        public String toJson()
        {
            // Works on a copy so that property values never get written into _strings.
            var map = new Dictionary<String, String>(_strings);
            foreach (PropertyInfo property in OwnProperties())
            {
                String value = (String)property.GetValue(this);
                // A null property leaves any map entry of the same name in place; for example, a
                // map value "a" is still written when the property is null.
                if (value != null)
                {
                    // A non-null property overrides a map entry of the same name.
                    map[property.Name] = value;
                }
            }
            return JsonSerializer.Serialize(map, JSON_OPTIONS);
        }

        // a JSON string as it is, anything else as its JSON text
        internal static String JsonText(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Null:
                    return null;
                default:
                    return element.GetRawText();
            }
        }

        private IEnumerable<PropertyInfo> OwnProperties()
        {
            // GetProperties also returns inherited members. The DeclaringType test drops
            // FNEntity's own indexer and anything declared on FNParam, and the index-parameter
            // test drops indexers declared by subclasses.
            foreach (PropertyInfo property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.DeclaringType != typeof(FNEntity) && property.DeclaringType != typeof(FNParam)
                    && property.PropertyType == typeof(String) && property.CanRead
                    && property.GetIndexParameters().Length == 0)
                {
                    yield return property;
                }
            }
        }
    }

    public class FNParam : FNEntity
    {
        public FNParam()
        {
        }

        public FNParam(String json)
        {
            fromJson(json);
        }

        /// <summary>
        /// Text that is not valid JSON gives an empty FNParam rather than an exception.
        /// </summary>
        public static implicit operator FNParam(String json)
        {
            return new FNParam(json);
        }

        public static implicit operator String(FNParam param)
        {
            return param == null ? null : param.toJson();
        }

        /// <summary>
        /// A JSON array as a list of strings (other values as their JSON text) or of FNParam types made from its objects.
        /// </summary>
        public static List<T> parseList<T>(String json)
        {
            // The list comes back empty for null or empty text, a non-array root, or invalid JSON.
            // It is also empty when T is neither String nor an FNEntity type, because every
            // element is then skipped.
            var list = new List<T>();
            if (String.IsNullOrEmpty(json))
            {
                return list;
            }
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(json))
                {
                    if (doc.RootElement.ValueKind != JsonValueKind.Array)
                    {
                        return list;
                    }
                    foreach (JsonElement element in doc.RootElement.EnumerateArray())
                    {
                        if (typeof(T) == typeof(String))
                        {
                            // A JSON null element becomes a null entry in the list.
                            list.Add((T)(object)JsonText(element));
                        }
                        else if (typeof(FNEntity).IsAssignableFrom(typeof(T)))
                        {
                            // CreateInstance needs a public parameterless constructor on T. An
                            // element that is not an object leaves its item empty, because
                            // fromJson ignores such a root.
                            var item = (FNEntity)Activator.CreateInstance(typeof(T));
                            item.fromJson(element.GetRawText());
                            list.Add((T)(object)item);
                        }
                    }
                }
            }
            catch (JsonException)
            {
            }
            return list;
        }
    }

    public class PlatformInfo : FNParam
    {
        /// <summary>
        /// Being a public string property, it is written by toJson and read by fromJson under the
        /// name fnpidraw.
        /// </summary>
        public string fnpidraw { set; get; }

        public PlatformInfo() : base()
        {
        }

        public PlatformInfo(String json) : base(json)
        {
        }

        public static implicit operator PlatformInfo(String json)
        {
            return new PlatformInfo(json);
        }
    }
}
