/*
 * Forwards to Newtonsoft.Json with its default settings, so callers use one Utility.JsonConvert
 * name.
 */
namespace Utility
{
    /// <summary>
    /// JSON 序列化（Newtonsoft.Json）
    /// </summary>
    public static class JsonConvert
    {
        public static string SerializeObject(object value)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(value);
        }

        public static T DeserializeObject<T>(string value)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(value);
        }

        /// <summary>
        /// anonymousTypeObject only supplies the target type; its own values are ignored.
        /// </summary>
        public static T DeserializeAnonymousType<T>(string value, T anonymousTypeObject)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeAnonymousType(value, anonymousTypeObject);
        }
    }
}
