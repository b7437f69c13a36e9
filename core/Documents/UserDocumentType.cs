using System;
using Abp.Domain.Entities;

namespace Peltafen.Compliance.Documents
{
    /// <summary>
    /// A user's progress on the documents of a type in an organization unit.
    /// </summary>
    public class UserDocumentType : Entity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual long DocumentTypeId { get; set; }

        public virtual long OuId { get; set; }

        public virtual long UserId { get; set; }

        public virtual bool Completed { get; set; }

        public virtual DateTime? DateOfCompletion { get; set; }
    }
}
