using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;
using Peltafen.Compliance.Data;

namespace Peltafen.Compliance.Commons
{
    /// <summary>
    /// One entry of a descriptive table; the entries of one table share a PartitionKey.
    /// </summary>
    public class Descriptive : FullAuditedEntity<long>, IMustHaveTenant, IDataModel
    {
        public virtual int TenantId { get; set; }

        public virtual string PartitionKey { get; set; }

        public virtual string Code { get; set; }

        public virtual string Name { get; set; }

        public virtual bool IsActive { get; set; }

        public virtual string Sign { get; set; }

        /// <summary>
        /// The entry of another table this one falls under (the category of a defined document).
        /// </summary>
        public virtual long? ParentDescriptiveId { get; set; }

        public object GetValue(string propertyName)
        {
            return GetType().GetProperty(propertyName)?.GetValue(this);
        }
    }
}
