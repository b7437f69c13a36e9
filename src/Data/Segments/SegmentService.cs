/*
 * Counts and reads the data records a segment selects by running the segment's model name and
 * filters through a DataServices resolved from the container.
 */
using Abp.Dependency;
using System.Collections.Generic;

namespace Peltafen.Compliance.Data.Segments
{
    public partial class SegmentService : ISegmentService
    {
        /// <summary>
        /// Defaults to adding the tenant predicate.
        /// </summary>
        public int CountSegmentedData(int? tenantId, Segment segment)
        {
            return CountSegmentedData(tenantId, segment, false);
        }

        public int CountSegmentedData(int? tenantId, Segment segment, bool doNotAddTenantPredicate)
        {
            // The resolved DataServices is released as soon as the count returns.
            using (var context = IocManager.Instance.ResolveAsDisposable<DataServices>())
            {
                return context.Object.CountModels(tenantId, segment.ModelName, doNotAddTenantPredicate,
                        new List<(string, string, object, string)>(GetSegmentedDataFilters(segment)));
            }
        }

        public IEnumerable<IDataModel> GetSegmentedData(int? tenantId, Segment segment)
        {
            // Like counting, reading adds the tenant predicate by default.
            return GetSegmentedData(tenantId, segment, false);
        }

        /// <summary>
        /// This is an iterator, so nothing runs until enumeration starts, and the resolved
        /// DataServices stays alive until enumeration ends or the enumerator is disposed.
        /// Associated values are loaded into each item before it is yielded.
        /// </summary>
        public IEnumerable<IDataModel> GetSegmentedData(int? tenantId, Segment segment, bool doNotAddTenantPredicate)
        {
            using (var context = IocManager.Instance.ResolveAsDisposable<DataServices>())
            {
                foreach (var item in context.Object.GetModels(tenantId, segment.ModelName, doNotAddTenantPredicate,
                    new List<(string, string, object, string)>(GetSegmentedDataFilters(segment))))
                {
                    context.Object.GetAssociatedValues(item);
                    yield return item;
                }
            }
        }
    }
}
