using System;
using System.ComponentModel.DataAnnotations.Schema;
using Abp.Domain.Entities;
using Peltafen.Compliance.Authorization.Users;

namespace Peltafen.Compliance.Documents
{
    /// <summary>
    /// A user's progress on the documents of a type in an organization unit; the type's creator and
    /// the editors of its documents are marked.
    /// </summary>
    public class UserDocumentType : Entity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual long DocumentTypeId { get; set; }

        public virtual long OuId { get; set; }

        public virtual long UserId { get; set; }

        public virtual bool Completed { get; set; }

        public virtual DateTime? DateOfCompletion { get; set; }

        public virtual bool IsCreator { get; set; }

        public virtual bool IsEditor { get; set; }

        [ForeignKey(nameof(DocumentTypeId))]
        public virtual DocumentType DocumentType { get; set; }

        [ForeignKey(nameof(UserId))]
        public virtual User User { get; set; }
    }
}
