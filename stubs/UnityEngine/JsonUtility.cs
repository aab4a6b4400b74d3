// Stand-in for UnityEngine.JsonUtility with Unity's rules (see Serialization.cs): serialized fields only,
// in declaration order, no spaces; null strings written as "", null arrays as [], null [Serializable]
// objects as a new object's values, Unity objects as their instance id; floats with a decimal point.
// Reading keeps the fields the text does not name. Newtonsoft.Json parses the text.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            if (obj == null) return "";
            if (obj is Object && !(obj is MonoBehaviour)) throw new ArgumentException("JsonUtility.ToJson does not support engine types.");
            Type t = obj.GetType();
            if (t.IsPrimitive || t == typeof(string) || t.IsEnum || Serial.elementtype(t) != null) return "{}";
            var sb = new StringBuilder();
            writeobject(sb, obj, t, 0);
            return sb.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (type.IsAbstract || typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            object obj = Serial.create(type);
            return readobject(parse(json), type, obj, 0);
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (objectToOverwrite is Object && !(objectToOverwrite is MonoBehaviour)) throw new ArgumentException("Engine types cannot be overwritten from JSON.");
            if (objectToOverwrite.GetType().IsValueType) throw new ArgumentException("Value types cannot be overwritten from JSON.");
            readobject(parse(json), objectToOverwrite.GetType(), objectToOverwrite, 0);
        }

        static void writeobject(StringBuilder sb, object obj, Type t, int depth)
        {
            sb.Append('{');
            bool first = true;
            foreach (FieldInfo f in Serial.fields(t))
            {
                if (depth + 1 >= Serial.maxdepth && Serial.holder(Serial.elementtype(f.FieldType) ?? f.FieldType)) continue;
                if (!first) sb.Append(',');
                first = false;
                writestring(sb, f.Name);
                sb.Append(':');
                writevalue(sb, f.GetValue(obj), f.FieldType, depth + 1);
            }
            sb.Append('}');
        }
        static void writevalue(StringBuilder sb, object v, Type t, int depth)
        {
            Type e = Serial.elementtype(t);
            if (e != null)
            {
                sb.Append('[');
                if (v != null)
                {
                    int i = 0;
                    foreach (object x in (IEnumerable)v) { if (i++ > 0) sb.Append(','); writevalue(sb, x, e, depth); }
                }
                sb.Append(']');
            }
            else if (t == typeof(string)) writestring(sb, (string)v ?? "");
            else if (t == typeof(bool)) sb.Append((bool)v ? "true" : "false");
            else if (t == typeof(float)) writefloat(sb, ((float)v).ToString("R", CultureInfo.InvariantCulture));
            else if (t == typeof(double)) writefloat(sb, ((double)v).ToString("R", CultureInfo.InvariantCulture));
            else if (t.IsEnum) sb.Append(Convert.ToInt64(v).ToString(CultureInfo.InvariantCulture));
            else if (t == typeof(char)) sb.Append(((int)(char)v).ToString(CultureInfo.InvariantCulture));
            else if (t.IsPrimitive) sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture));
            else if (typeof(Object).IsAssignableFrom(t)) sb.Append("{\"instanceID\":").Append(v is Object o && o ? o.GetInstanceID() : 0).Append('}');
            else writeobject(sb, v ?? Serial.create(t), t, depth);
        }
        static void writefloat(StringBuilder sb, string s)
        {
            sb.Append(s);
            if (s.IndexOfAny(new[] { '.', 'E', 'N', 'I' }) < 0) sb.Append(".0");
        }
        static void writestring(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        static JObject parse(string json)
        {
            JToken tok;
            try
            {
                using var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double };
                tok = JToken.ReadFrom(reader);
            }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
            return tok as JObject ?? throw new ArgumentException("JSON must represent an object type.");
        }
        static object readobject(JObject jo, Type t, object obj, int depth)
        {
            foreach (FieldInfo f in Serial.fields(t))
            {
                if (!jo.TryGetValue(f.Name, out JToken tok)) continue;
                if (depth + 1 >= Serial.maxdepth && Serial.holder(Serial.elementtype(f.FieldType) ?? f.FieldType)) continue;
                f.SetValue(obj, readvalue(tok, f.FieldType, f.GetValue(obj), depth + 1));
            }
            return obj;
        }
        // a value of the text as the field's type; what does not fit keeps the field as it was
        static object readvalue(JToken tok, Type t, object current, int depth)
        {
            try
            {
                Type e = Serial.elementtype(t);
                if (e != null)
                {
                    if (!(tok is JArray ja)) return tok.Type == JTokenType.Null ? (t.IsArray ? Array.CreateInstance(e, 0) : Activator.CreateInstance(t)) : current;
                    IList list = t.IsArray ? Array.CreateInstance(e, ja.Count) : (IList)Activator.CreateInstance(t);
                    for (int i = 0; i < ja.Count; i++)
                    {
                        object x = readvalue(ja[i], e, e.IsValueType ? Activator.CreateInstance(e) : null, depth);
                        if (t.IsArray) list[i] = x; else list.Add(x);
                    }
                    return list;
                }
                if (t == typeof(string)) return tok.Type == JTokenType.Null ? "" : tok.Type == JTokenType.String ? (string)tok : tok.ToString(Formatting.None);
                if (typeof(Object).IsAssignableFrom(t)) return current;
                if (t.IsEnum) return Enum.ToObject(t, tok.Type == JTokenType.String ? Enum.Parse(t, (string)tok) : Convert.ToInt64((double)tok));
                if (t == typeof(bool)) return tok.Type == JTokenType.Boolean ? (bool)tok : Convert.ToDouble(((JValue)tok).Value, CultureInfo.InvariantCulture) != 0;
                if (t == typeof(float)) return (float)(double)tok;
                if (t == typeof(double)) return (double)tok;
                if (t == typeof(char)) return tok.Type == JTokenType.String ? ((string)tok)[0] : (char)(long)tok;
                if (t.IsPrimitive)
                {
                    object n = ((JValue)tok).Value;
                    if (n is double d) n = Math.Truncate(d);
                    if (n is string s) n = double.Parse(s, CultureInfo.InvariantCulture);
                    return Convert.ChangeType(n, t, CultureInfo.InvariantCulture);
                }
                if (!(tok is JObject jo)) return current ?? (Serial.holder(t) ? Serial.create(t) : null);
                object obj = current ?? Serial.create(t);
                return readobject(jo, t, obj, depth);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException)
            {
                return current;
            }
        }
    }
}
