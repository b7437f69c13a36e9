using System.Collections.Generic;

namespace Peltafen.Compliance.Data.DynamicForms
{
    /// <summary>
    /// The answers given to a form configuration.
    /// </summary>
    public class DynFormData
    {
        public long FormID { get; set; }

        public List<DynFormDataControl> Data { get; set; } = new List<DynFormDataControl>();
    }
}
