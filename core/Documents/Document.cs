/*
 * Records a document per tenant and user, tied to a definition and a type, with its state, flags,
 * timestamps and the file bytes held in the row. As a full-audited ABP entity, it gets creation,
 * change and deletion audit fields from its base class, and its deletes are soft.
 */
using System;
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;
using static Peltafen.Compliance.Shared.DocumentConsts;

namespace Peltafen.Compliance.Documents
{
    /// <summary>
    /// A reader's copy of a published document definition, with its file.
    /// </summary>
    public class Document : FullAuditedEntity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual long UserId { get; set; }

        public virtual long DocumentDefinitionId { get; set; }

        public virtual long DocumentTypeId { get; set; }

        public virtual string Description { get; set; }

        public virtual bool ProcessingStatus { get; set; }

        public virtual DocumentState DocumentState { get; set; }

        public virtual bool IsActive { get; set; }

        public virtual bool IsAvailable { get; set; }

        public virtual DateTime Created { get; set; }

        public virtual DateTime Edited { get; set; }

        public virtual string FileName { get; set; }

        /// <summary>
        /// Holds the whole file in the entity, so loading the row loads the file.
        /// </summary>
        public virtual byte[] FileContent { get; set; }
    }
}
