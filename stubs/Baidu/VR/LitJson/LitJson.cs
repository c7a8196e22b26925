// Stand-in of the app's JSON library (Baidu.VR.LitJson), handing parsing and writing on to the LitJson package.
using System;
using System.Globalization;

namespace Baidu.VR.LitJson
{
    public enum JsonType
    {
        None,
        Object,
        Array,
        String,
        Int,
        Long,
        Double,
        Boolean
    }

    // Every node of a parsed or built tree is of this type.
    public class JsonData : global::LitJson.JsonData
    {
        public JsonData()
        {
        }

        public JsonData(bool boolean) : base(boolean)
        {
        }

        public JsonData(double number) : base(number)
        {
        }

        public JsonData(int number) : base(number)
        {
        }

        public JsonData(long number) : base(number)
        {
        }

        public JsonData(string str) : base(str)
        {
        }

        public new JsonData this[string prop_name]
        {
            get => (JsonData)base[prop_name];
            set => base[prop_name] = value;
        }

        public new JsonData this[int index]
        {
            get => (JsonData)base[index];
            set => base[index] = value;
        }

        public new int Add(object value) => base.Add(value == null || value is JsonData ? value : Wrap(value));

        public new JsonType GetJsonType() => (JsonType)base.GetJsonType();

        public void SetJsonType(JsonType type) => base.SetJsonType((global::LitJson.JsonType)type);

        public bool TryGetValue(string key, out JsonData value)
        {
            value = IsObject && ContainsKey(key) ? this[key] : null;
            return value != null;
        }

        public float ToFloat() => IsString ? float.Parse((string)this, CultureInfo.InvariantCulture) : (float)this;

        public long ToLong() => IsString ? long.Parse((string)this, CultureInfo.InvariantCulture) : (long)this;

        public bool ToBool() => IsString ? bool.Parse((string)this) : (bool)this;

        internal static JsonData Wrap(object value)
        {
            switch (value)
            {
                case bool b: return new JsonData(b);
                case int i: return new JsonData(i);
                case long l: return new JsonData(l);
                case float f: return f;
                case double d: return new JsonData(d);
                case string s: return new JsonData(s);
                default: throw new ArgumentException("Unable to wrap " + value.GetType() + " with JsonData");
            }
        }

        private global::LitJson.JsonData Base => this;

        public static implicit operator JsonData(bool data) => new JsonData(data);
        public static implicit operator JsonData(int data) => new JsonData(data);
        public static implicit operator JsonData(long data) => new JsonData(data);
        public static implicit operator JsonData(double data) => new JsonData(data);
        public static implicit operator JsonData(float data) => new JsonData(double.Parse(data.ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture));
        public static implicit operator JsonData(string data) => new JsonData(data);

        public static explicit operator bool(JsonData data) => (bool)data.Base;
        public static explicit operator string(JsonData data) => (string)data.Base;

        public static explicit operator int(JsonData data) =>
            data.IsInt ? (int)data.Base : data.IsLong ? checked((int)(long)data.Base) : data.IsDouble ? (int)(double)data.Base : throw NotNumber();

        public static explicit operator long(JsonData data) =>
            data.IsLong ? (long)data.Base : data.IsInt ? (int)data.Base : data.IsDouble ? (long)(double)data.Base : throw NotNumber();

        public static explicit operator double(JsonData data) =>
            data.IsDouble ? (double)data.Base : data.IsInt ? (int)data.Base : data.IsLong ? (long)data.Base : throw NotNumber();

        public static explicit operator float(JsonData data) => (float)(double)data;

        private static InvalidCastException NotNumber() => new InvalidCastException("Instance of JsonData doesn't hold a number");
    }

    public static class JsonDataExtensions
    {
        // The member, or null when the data is not an object or has no such member.
        public static JsonData GetValue(this JsonData json, string key)
        {
            return json != null && json.IsObject && json.ContainsKey(key) ? json[key] : null;
        }

        // The member converted to T; the default when it is missing, null or does not convert.
        public static T GetValue<T>(this JsonData json, string key, T defaultValue)
        {
            JsonData v = GetValue(json, key);
            if (v == null)
            {
                return defaultValue;
            }
            try
            {
                object r = Convert(v, typeof(T));
                return r is T t ? t : defaultValue;
            }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException || e is InvalidOperationException)
            {
                return defaultValue;
            }
        }

        private static object Convert(JsonData v, Type type)
        {
            if (type == typeof(string))
            {
                return v.IsString ? (string)v : v.ToJson();
            }
            if (type == typeof(JsonData) || type == typeof(object))
            {
                return v;
            }
            string s = v.IsString ? (string)v : null;
            CultureInfo c = CultureInfo.InvariantCulture;
            if (type == typeof(bool))
            {
                return s != null ? bool.Parse(s) : (bool)v;
            }
            if (type == typeof(int))
            {
                return s != null ? int.Parse(s, c) : (int)v;
            }
            if (type == typeof(long))
            {
                return s != null ? long.Parse(s, c) : (long)v;
            }
            if (type == typeof(float))
            {
                return s != null ? float.Parse(s, c) : (float)v;
            }
            if (type == typeof(double))
            {
                return s != null ? double.Parse(s, c) : (double)v;
            }
            return null;
        }
    }

    public static class JsonMapper
    {
        public static JsonData ToObject(string json)
        {
            return (JsonData)global::LitJson.JsonMapper.ToWrapper(() => new JsonData(), json);
        }

        public static string ToJson(object obj)
        {
            return global::LitJson.JsonMapper.ToJson(obj);
        }
    }
}
