using System;
using Abp.Domain.Entities;

namespace Peltafen.Compliance.Documents
{
    /// <summary>
    /// A version of a document of a type; its file is the binary object OriginalDocumentDefinitionId.
    /// </summary>
    public class DocumentDefinition : Entity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual long PycChapterId { get; set; }

        public virtual long DocumentTypeId { get; set; }

        public virtual string Name { get; set; }

        public virtual int Version { get; set; }

        public virtual int HomologotedVersion { get; set; }

        public virtual bool VersionHomologated { get; set; }

        public virtual DateTime DateOfCreation { get; set; }

        public virtual DateTime? StartingDate { get; set; }

        public virtual DateTime? EndingDate { get; set; }

        public virtual string EvaluationCriteria { get; set; }

        public virtual bool IsActive { get; set; }

        public virtual bool IsCompliance { get; set; }

        public virtual bool IsThereQuestionDesempate { get; set; }

        public virtual bool IsVisualizable { get; set; }

        public virtual Guid OriginalDocumentDefinitionId { get; set; }

        public virtual string SupportingDocumentIds { get; set; }
    }
}
