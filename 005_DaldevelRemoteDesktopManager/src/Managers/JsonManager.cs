using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Serializes objects to JSON text and back.
    /// </summary>
    public static class JsonManager
    {
        /// <summary>
        /// Null or empty text gives the type's default.
        /// </summary>
        public static T LoadObjectFromString<T>(string json)
        {
            return string.IsNullOrEmpty(json) ? default(T) : JsonConvert.DeserializeObject<T>(json);
        }

        public static string SaveObjectToString(object value)
        {
            return JsonConvert.SerializeObject(value);
        }
    }
}
