using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Features;
using Peltafen.Compliance.Data.DynamicForms;
using Peltafen.Compliance.Data.DynamicForms.Configuration;
using Peltafen.Compliance.Features;

namespace Peltafen.Compliance.Data
{
    /// <summary>
    /// Hands out the data repositories of one area under a caption.
    /// </summary>
    public abstract class RepositoryProvider
    {
        public IFeatureChecker FeatureChecker { get; set; }

        public abstract string Caption { get; }

        public abstract Task<Repository> GetRepositoryAsync(int? tenantId, string name);

        public abstract Task<IEnumerable<Repository>> GetRepositoriesAsync(int? tenantId);

        protected Task<bool> IsEnabledAsync(int? tenantId, string featureName)
        {
            return FeatureChecker.IsEnabledAsync(tenantId, featureName);
        }

        /// <summary>
        /// The form configurations in use of the tenant's tabs of that name.
        /// </summary>
        protected async Task<ICollection<DynamicFormConfig>> GetConfigsAsync(int? tenantId, string name)
        {
            return (await FormTabConfigurations.GetAllAsync(tenantId)).Where(x => x.Name == name).ToList();
        }

        protected async Task<IEnumerable<DynamicFormConfig>> GetAllConfigsAsync(int? tenantId)
        {
            return await FormTabConfigurations.GetAllAsync(tenantId);
        }
    }
}
