/*
 * A form configuration's version and controls, filled from DynamicFormConfig, with a deep copy
 * that can be changed freely.
 */
using System.Collections.Generic;
using Abp.AutoMapper;
using Newtonsoft.Json;

namespace Peltafen.Compliance.Data.DynamicForms
{
    [AutoMapFrom(typeof(DynamicFormConfig))]
    public class DynamicFormConfigDto
    {
        /// <summary>
        /// Deserialize.FormData accepts form data only when its FormID equals this.
        /// </summary>
        public long ID { get; set; }

        public string EntityName { get; set; }

        public int Version { get; set; }

        public List<DynFormControl> Controls { get; set; } = new List<DynFormControl>();

        /// <summary>
        /// A copy that shares no control or option with this one.
        /// </summary>
        public DynamicFormConfigDto CloneOwned()
        {
            // The JSON round trip builds new objects all the way down; members marked JsonIgnore
            // come back unset.
            return JsonConvert.DeserializeObject<DynamicFormConfigDto>(JsonConvert.SerializeObject(this));
        }
    }
}
