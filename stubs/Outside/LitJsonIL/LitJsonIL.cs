// Stand-in of the LitJsonIL JSON library, handed on to the LitJson package.
namespace LitJsonIL
{
    public class JsonData
    {
        readonly LitJson.JsonData inner;

        internal JsonData(LitJson.JsonData inner)
        {
            this.inner = inner;
        }

        public JsonData this[string key] => new JsonData(inner[key]);

        public static explicit operator string(JsonData data)
        {
            return (string)data.inner;
        }
    }

    public static class JsonMapper
    {
        public static JsonData ToObject(string json)
        {
            return new JsonData(LitJson.JsonMapper.ToObject(json));
        }
    }
}
