using System.Threading.Tasks;
using Abp.Application.Features;

namespace Peltafen.Compliance.Features
{
    public static class FeatureCheckerExtensions
    {
        /// <summary>
        /// Whether the tenant has the feature on; the host has no tenant features.
        /// </summary>
        public static async Task<bool> IsEnabledAsync(this IFeatureChecker featureChecker, int? tenantId, string featureName)
        {
            return tenantId.HasValue && await featureChecker.IsEnabledAsync(tenantId.Value, featureName);
        }
    }
}
