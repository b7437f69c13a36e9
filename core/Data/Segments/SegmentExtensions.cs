/*
 * Collects the segments that every registered segment provider offers. The localization manager
 * serves only as the extension's anchor and is not used.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Dependency;
using Abp.Localization;
using Peltafen.Compliance.Data.InfoServices;

namespace Peltafen.Compliance.Data.Segments
{
    public static class SegmentExtensions
    {
        /// <summary>
        /// The segments every segment provider offers the tenant of the criteria.
        /// </summary>
        public static async Task<IEnumerable<Segment>> GetSegmentsAsync(this ILocalizationManager localizationManager, SearchCriteria criteria)
        {
            var segments = new List<Segment>();
            // Providers are awaited one after another, so their segments arrive in resolution
            // order, and one failing provider fails the whole call.
            foreach (var provider in IocManager.Instance.ResolveAll<ISegmentProvider>())
            {
                // Segments with the same name from different providers are all kept.
                segments.AddRange(await provider.GetSegmentsAsync(criteria.TenantId));
            }

            return segments;
        }
    }
}
