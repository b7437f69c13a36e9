/*
 * Records, per tenant, one document definition with its chapter, type, version and homologation
 * state, validity window, reading and notification rules, and uploader. It is a full-audited,
 * soft-deletable ABP entity that must belong to a tenant. The file is kept outside the row and
 * referenced by a binary object id.
 */
using System;
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;

namespace Peltafen.Compliance.Documents
{
    /// <summary>
    /// A version of a document of a type; its file is the binary object OriginalDocumentDefinitionId.
    /// The versions of one document share DocumentId, the id of the first.
    /// </summary>
    public class DocumentDefinition : FullAuditedEntity<long>, IMustHaveTenant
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

        /// <summary>
        /// Identifies the binary object that holds the file; SetNewDocumentBinary replaces it.
        /// </summary>
        public virtual Guid OriginalDocumentDefinitionId { get; set; }

        public virtual string SupportingDocumentIds { get; set; }

        public virtual long DocumentId { get; set; }

        public virtual string EncodedName { get; set; }

        public virtual DocumentConsts.DocumentType Type { get; set; }

        public virtual DocumentConsts.DocumentDefinitionState State { get; set; }

        public virtual bool MandatoryRead { get; set; }

        public virtual bool MandatoryTest { get; set; }

        public virtual bool ContinuousValidation { get; set; }

        public virtual bool AllowShare { get; set; }

        public virtual bool RequireComment { get; set; }

        public virtual bool RequireSignature { get; set; }

        public virtual bool NotifyPublication { get; set; }

        public virtual bool NotifyRevalidation { get; set; }

        public virtual string FileName { get; set; }

        public virtual string UploaderUserName { get; set; }

        public virtual string UploaderFullName { get; set; }

        public virtual string UploaderJobTitle { get; set; }

        /// <summary>
        /// Sets the file reference and the uploader fields in one call so that they describe the
        /// same upload. Version, Name and State are left as they are.
        /// </summary>
        public virtual void SetNewDocumentBinary(Guid binaryObjectId, string fileName, string userName, string fullName, string jobTitle)
        {
            OriginalDocumentDefinitionId = binaryObjectId;
            FileName = fileName;
            UploaderUserName = userName;
            UploaderFullName = fullName;
            UploaderJobTitle = jobTitle;
        }
    }
}
