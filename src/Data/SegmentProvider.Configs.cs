/*
 * Reads the tenant's form tab configurations for segment providers, either every one or only those
 * of one name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Peltafen.Compliance.Data.DynamicForms;
using Peltafen.Compliance.Data.DynamicForms.Configuration;

namespace Peltafen.Compliance.Data
{
    public abstract partial class SegmentProvider
    {
        /// <summary>
        /// The form configurations in use of the tenant's tabs of that name.
        /// </summary>
        protected async Task<ICollection<DynamicFormConfig>> GetConfigsAsync(int? tenantId, string name)
        {
            // The name match is exact and case-sensitive. No match gives an empty list.
            return (await FormTabConfigurations.GetAllAsync(tenantId)).Where(x => x.Name == name).ToList();
        }

        protected async Task<IEnumerable<DynamicFormConfig>> GetAllConfigsAsync(int? tenantId)
        {
            // Returns every configuration, unfiltered, as the store returns it.
            return await FormTabConfigurations.GetAllAsync(tenantId);
        }
    }
}
