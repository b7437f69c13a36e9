/*
 * Tenant-side service that filters segments by category.
 */
using Abp.Authorization;
using Abp.Dependency;
using Abp.MultiTenancy;
using Peltafen.Compliance.Authorization;
using Peltafen.Compliance.Data.Segments;
using System.Linq;
using System.Threading.Tasks;

namespace Peltafen.Compliance.Data
{
    [MultiTenancySide(MultiTenancySides.Tenant)]
    public partial class SegmentApplicationService : ComplianceAppServiceBase, ISegmentApplicationService
    {
        /// <summary>
        /// categories is a comma-separated list that is split without trimming, so "a, b" looks for
        /// " b"; a segment is kept when it contains any listed category; null input throws.
        /// </summary>
        public async Task<Segment[]> GetSegmentOptions(string categories)
        {
            var cats = categories.Split(',');
            return (await GetSegments()).Where(s => cats.Any(c => s.Categories.Contains(c))).ToArray();
        }
    }
}
