using System;
using Abp.Domain.Entities;

namespace Peltafen.Compliance.Storage
{
    public class BinaryObject : Entity<Guid>, IMayHaveTenant
    {
        public BinaryObject()
        {
            Id = Guid.NewGuid();
        }

        public BinaryObject(int? tenantId, byte[] bytes, string description = null)
            : this()
        {
            TenantId = tenantId;
            Bytes = bytes;
            Description = description;
        }

        public virtual int? TenantId { get; set; }

        public virtual string Description { get; set; }

        public virtual byte[] Bytes { get; set; }

        /// <summary>
        /// The kind (ObjectName, as "User") and the id (ObjectId) of what the binary belongs to.
        /// </summary>
        public virtual string ObjectName { get; set; }

        public virtual string ObjectId { get; set; }
    }
}
