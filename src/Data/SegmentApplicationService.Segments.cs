/*
 * Collects the segments of every registered segment provider for the session's tenant into one
 * list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Dependency;
using Peltafen.Compliance.Data.Segments;

namespace Peltafen.Compliance.Data
{
    public partial class SegmentApplicationService
    {
        public IIocResolver IocResolver { get; set; }

        /// <summary>
        /// The segments every segment provider offers the tenant.
        /// </summary>
        private async Task<IEnumerable<Segment>> GetSegments()
        {
            var segments = new List<Segment>();
            // Providers are awaited one at a time and their results appended, with duplicates
            // kept. One provider that throws fails the whole call.
            foreach (var provider in IocResolver.ResolveAll<ISegmentProvider>())
            {
                segments.AddRange(await provider.GetSegmentsAsync(AbpSession.TenantId));
            }

            return segments;
        }
    }
}
