using System.Linq;
using Abp.Dependency;
using Abp.Runtime.Session;
using Peltafen.Compliance.Data.Fetches;
using Peltafen.Compliance.Data.Segments;

namespace Peltafen.Compliance.Data.Query
{
    public class ComplianceQueryManager
    {
        public static ComplianceQueryManager Instance { get; } = new ComplianceQueryManager();

        public SegmentRepository SegmentRepository { get; } = new SegmentRepository();
    }

    /// <summary>
    /// The segments the segment providers offer, fetched by id.
    /// </summary>
    public class SegmentRepository
    {
        public SegmentRecord Fetch(FetchClause clause)
        {
            int? tenantId = clause.TenantId < 0 ? IocManager.Instance.Resolve<IAbpSession>().TenantId : clause.TenantId;
            var segment = IocManager.Instance.ResolveAll<ISegmentProvider>()
                .SelectMany(p => p.GetSegmentsAsync(tenantId).GetAwaiter().GetResult())
                .FirstOrDefault(s => s.ID == clause.Id);
            return segment == null ? null : new SegmentRecord { Id = segment.ID, Segment1 = segment.Name };
        }
    }

    public class SegmentRecord
    {
        public int Id { get; set; }

        /// <summary>
        /// The segment's name, the value a control that defaults to the segment takes.
        /// </summary>
        public string Segment1 { get; set; }
    }
}
