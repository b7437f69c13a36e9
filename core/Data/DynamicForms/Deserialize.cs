using Newtonsoft.Json;

namespace Peltafen.Compliance.Data.DynamicForms
{
    public static class Deserialize
    {
        /// <summary>
        /// The form data serialized, or null when it is not form data of that configuration.
        /// </summary>
        public static DynFormData FormData(DynamicFormConfigDto config, string serializedData)
        {
            DynFormData data;
            try
            {
                data = JsonConvert.DeserializeObject<DynFormData>(serializedData);
            }
            catch (JsonException)
            {
                return null;
            }

            return data != null && data.FormID == config.ID ? data : null;
        }
    }
}
