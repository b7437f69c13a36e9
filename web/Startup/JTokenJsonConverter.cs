using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Newtonsoft.Json.Linq;

namespace Peltafen.Compliance.Web.Startup
{
    /// <summary>
    /// Writes a Newtonsoft.Json value (JArray, JObject: the notification data as ABP's notification store hands it back)
    /// as the JSON it holds, in answers and SignalR pushes.
    /// </summary>
    public class JTokenJsonConverter : JsonConverter<JToken>
    {
        public override bool CanConvert(Type typeToConvert)
        {
            return typeof(JToken).IsAssignableFrom(typeToConvert);
        }

        public override JToken Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            using var document = JsonDocument.ParseValue(ref reader);
            return JToken.Parse(document.RootElement.GetRawText());
        }

        public override void Write(Utf8JsonWriter writer, JToken value, JsonSerializerOptions options)
        {
            writer.WriteRawValue(value.ToString(Newtonsoft.Json.Formatting.None));
        }
    }
}
