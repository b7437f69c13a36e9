/*
 * Declares counting and listing of the data a segment selects for a tenant; the overloads with
 * doNotAddTenantPredicate let a caller ask that no tenant condition be added.
 */
using System.Collections.Generic;

namespace Peltafen.Compliance.Data.Segments
{
    public interface ISegmentService
    {
        int CountSegmentedData(int? tenantId, Segment segment);

        int CountSegmentedData(int? tenantId, Segment segment, bool doNotAddTenantPredicate);

        IEnumerable<IDataModel> GetSegmentedData(int? tenantId, Segment segment);

        IEnumerable<IDataModel> GetSegmentedData(int? tenantId, Segment segment, bool doNotAddTenantPredicate);
    }
}
