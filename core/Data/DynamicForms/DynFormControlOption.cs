using System.Collections.Generic;
using Newtonsoft.Json;

namespace Peltafen.Compliance.Data.DynamicForms
{
    /// <summary>
    /// An option of a control: in a configuration with the controls shown under it (SubControls), in
    /// form data with the answers to them (Controls) and what of it is selected.
    /// </summary>
    public class DynFormControlOption
    {
        public string ID { get; set; }

        public string Name { get; set; }

        public bool NotForRuleBuilding { get; set; }

        public List<DynFormControl> SubControls { get; set; } = new List<DynFormControl>();

        public List<DynFormDataControl> Controls { get; set; } = new List<DynFormDataControl>();

        public List<string> Selected { get; set; } = new List<string>();

        public List<DynFormControlOption> Options { get; set; } = new List<DynFormControlOption>();

        public DynFormControlOption CloneOwned()
        {
            return JsonConvert.DeserializeObject<DynFormControlOption>(JsonConvert.SerializeObject(this));
        }
    }
}
