/*
 * Declares a captioned source of segments for a tenant, which lists all of them or fetches one by
 * name.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Peltafen.Compliance.Data.Segments
{
    public interface ISegmentProvider
    {
        string Caption { get; }

        Task<Segment> GetSegmentAsync(int? tenantId, string name);

        Task<IEnumerable<Segment>> GetSegmentsAsync(int? tenantId);
    }
}
