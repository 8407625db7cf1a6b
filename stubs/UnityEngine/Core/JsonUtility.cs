// Stand-in for UnityEngine.JsonUtility: System.Text.Json over the fields Unity serializes (public or [SerializeField]), never properties.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions s_Compact = MakeOptions(false);
        static readonly JsonSerializerOptions s_Pretty = MakeOptions(true);

        static JsonSerializerOptions MakeOptions(bool pretty)
        {
            var o = new JsonSerializerOptions
            {
                WriteIndented = pretty,
                IndentSize = 4,
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
                AllowTrailingCommas = true,
                ReadCommentHandling = JsonCommentHandling.Skip,
                NumberHandling = JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.AllowNamedFloatingPointLiterals,
                TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { UnityFields } },
            };
            o.Converters.Add(new LenientString());
            o.Converters.Add(new LenientNumber<int>((ref Utf8JsonReader r) => r.TryGetInt32(out int v) ? v : (int)r.GetDouble(), (w, v) => w.WriteNumberValue(v)));
            o.Converters.Add(new LenientNumber<long>((ref Utf8JsonReader r) => r.TryGetInt64(out long v) ? v : (long)r.GetDouble(), (w, v) => w.WriteNumberValue(v)));
            o.Converters.Add(new LenientNumber<float>((ref Utf8JsonReader r) => r.GetSingle(), (w, v) => w.WriteNumberValue(v)));
            o.Converters.Add(new LenientNumber<double>((ref Utf8JsonReader r) => r.GetDouble(), (w, v) => w.WriteNumberValue(v)));
            return o;
        }

        // Replaces the members of every object contract with the fields Unity would serialize.
        static void UnityFields(JsonTypeInfo info)
        {
            // Dictionary contracts are left as System.Text.Json builds them, so dictionaries are
            // written and read, while Unity's serializer skips dictionary fields.
            if (info.Kind != JsonTypeInfoKind.Object) return;
            Type t = info.Type;
            info.Properties.Clear();
            if (info.CreateObject == null && !t.IsAbstract && !t.IsInterface)
            {
                ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                info.CreateObject = ctor != null ? () => ctor.Invoke(null) : () => RuntimeHelpers.GetUninitializedObject(t);
            }
            foreach (FieldInfo f in Serialization.SerializedFields(t))
            {
                // Fields holding a UnityEngine.Object are dropped entirely here; Unity writes them
                // as an instance ID.
                if (typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                JsonPropertyInfo p = info.CreateJsonPropertyInfo(f.FieldType, f.Name);
                FieldInfo field = f;
                p.Get = o => WriteValue(field.GetValue(o), field.FieldType);
                p.Set = (o, v) => field.SetValue(o, v);
                info.Properties.Add(p);
            }
        }

        // Unity writes no nulls: a null string is "", a null list [], a null class its default.
        static object WriteValue(object v, Type type)
        {
            if (v != null) return v;
            if (type == typeof(string)) return "";
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (Serialization.IsListType(type)) return Activator.CreateInstance(type);
            if (type.IsClass && !type.IsAbstract && type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).All(f => f.FieldType != type))
            {
                ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
            }
            return null;
        }

        // Reads a number or a boolean into a string field as its text, as Unity is lenient there.
        sealed class LenientString : JsonConverter<string>
        {
            public override string Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                switch (reader.TokenType)
                {
                    case JsonTokenType.String: return reader.GetString();
                    case JsonTokenType.Null: return null;
                    case JsonTokenType.Number:
                    case JsonTokenType.True:
                    case JsonTokenType.False:
                        return System.Text.Encoding.UTF8.GetString(reader.HasValueSequence ? System.Buffers.BuffersExtensions.ToArray(reader.ValueSequence) : reader.ValueSpan.ToArray());
                    default:
                        reader.Skip();
                        return "";
                }
            }

            public override void Write(Utf8JsonWriter writer, string value, JsonSerializerOptions options) => writer.WriteStringValue(value ?? "");
        }

        // Reads null as 0 and a quoted number as the number, where System.Text.Json would throw.
        sealed class LenientNumber<T> : JsonConverter<T> where T : struct, IConvertible
        {
            public delegate T Reader(ref Utf8JsonReader r);
            readonly Reader m_Read;
            readonly Action<Utf8JsonWriter, T> m_Write;
            public LenientNumber(Reader read, Action<Utf8JsonWriter, T> write) { m_Read = read; m_Write = write; }

            public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                switch (reader.TokenType)
                {
                    case JsonTokenType.Null: return default;
                    case JsonTokenType.True: return (T)Convert.ChangeType(1, typeof(T));
                    case JsonTokenType.False: return default;
                    case JsonTokenType.String:
                        string s = reader.GetString();
                        return double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double d)
                            ? (T)Convert.ChangeType(d, typeof(T), System.Globalization.CultureInfo.InvariantCulture) : default;
                    case JsonTokenType.Number: return m_Read(ref reader);
                    default: reader.Skip(); return default;
                }
            }

            public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options) => m_Write(writer, value);
        }

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            Type t = obj.GetType();
            if (t.IsPrimitive || t == typeof(string) || t.IsEnum || t.IsArray || obj is IList) return "{}";
            return JsonSerializer.Serialize(obj, t, prettyPrint ? s_Pretty : s_Compact);
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrWhiteSpace(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            try { return FillDefaults(JsonSerializer.Deserialize(json, type, s_Compact), 0); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }

        // Unity's serializer has no null for these: a missing string is "", a missing array or list is
        // empty and a missing [Serializable] class is a new instance (to a limited depth, as in Unity).
        static object FillDefaults(object obj, int depth)
        {
            if (obj == null || depth > 7 || obj is string || obj.GetType().IsPrimitive) return obj;
            if (obj is IList list) { foreach (object item in list) FillDefaults(item, depth + 1); return obj; }
            foreach (FieldInfo f in Serialization.SerializedFields(obj.GetType()))
            {
                Type ft = f.FieldType;
                object v = f.GetValue(obj);
                if (v == null && !typeof(Object).IsAssignableFrom(ft))
                {
                    v = ft == typeof(string) || ft.IsArray || depth < 7 ? Serialization.EmptyValue(ft) : null;
                    f.SetValue(obj, v);
                }
                if (!ft.IsValueType || !ft.IsPrimitive) FillDefaults(v, depth + 1);
            }
            return obj;
        }

        /// <summary>Sets the fields of objectToOverwrite that the JSON names; the others keep their values.</summary>
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (string.IsNullOrWhiteSpace(json)) return;
            try
            {
                using JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
                foreach (FieldInfo f in Serialization.SerializedFields(objectToOverwrite.GetType()))
                {
                    if (typeof(Object).IsAssignableFrom(f.FieldType) || !doc.RootElement.TryGetProperty(f.Name, out JsonElement e)) continue;
                    f.SetValue(objectToOverwrite, e.Deserialize(f.FieldType, s_Compact));
                }
            }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }
    }
}
