/*
 * Inserts or updates one Descriptive per call for a tenant. It matches an undeleted row with the
 * same tenant, partition key and code, and saves in a context that is disposed when the call ends.
 */
using System.Linq;
using Abp.Dependency;
using Abp.MultiTenancy;
using Peltafen.Compliance.Data;

namespace Peltafen.Compliance.Commons
{
    [MultiTenancySide(MultiTenancySides.Tenant)]
    public partial class DescriptiveDataServices : DataServices, ITransientDependency
    {
        public DescriptiveDataServices()
        {
        }

        public override void Upsert(int? tenantId, long? userId, IDataModel model, string executionId, string data)
        {
            var descriptive = (Descriptive)model;
            using (var context = GetSqlServerApi(tenantId).DbContext)
            {
                // Deleted rows are ignored in the match, so a deleted record with the same key
                // leads to a new insert rather than an update.
                var stored = context.Descriptives.FirstOrDefault(d => d.TenantId == tenantId && !d.IsDeleted &&
                                                                      d.PartitionKey == descriptive.PartitionKey && d.Code == descriptive.Code);
                if (stored == null)
                {
                    // A null tenantId makes Value throw InvalidOperationException on the insert
                    // path.
                    descriptive.TenantId = tenantId.Value;
                    descriptive.CreatorUserId = userId;
                    context.Descriptives.Add(descriptive);
                }
                else
                {
                    // An update copies only Name and IsActive and records the modifier; any other
                    // values on the incoming model are ignored.
                    stored.Name = descriptive.Name;
                    stored.IsActive = descriptive.IsActive;
                    stored.LastModifierUserId = userId;
                }

                context.SaveChanges();
            }
        }
    }
}
