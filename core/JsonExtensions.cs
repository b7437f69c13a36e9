using System.Text.Json;

namespace Peltafen.Compliance
{
    public static class JsonExtensions
    {
        /// <summary>
        /// The object as JSON with its property names as they are.
        /// </summary>
        public static string ToJson(this object value)
        {
            return JsonSerializer.Serialize(value, value?.GetType() ?? typeof(object));
        }
    }
}
