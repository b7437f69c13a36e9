/*
 * Carries a document definition between the application layer and its callers as an ABP entity DTO
 * keyed by a long id; it holds data only, with no behavior of its own.
 */
using System;
using Abp.Application.Services.Dto;
using Peltafen.Compliance.Documents;

namespace Peltafen.Compliance.Dto
{
    public class DocumentDefinitionDto : EntityDto<long>
    {
        public long DocumentId { get; set; }

        /// <summary>
        /// A numeric type identifier kept apart from the enum in Type and from DocumentTypeName;
        /// the three are set independently and nothing here keeps them in step.
        /// </summary>
        public long DocumentType { get; set; }

        public string DocumentTypeName { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// This DocumentConsts comes from the Documents namespace, a different type from the Shared
        /// one that DocumentDto imports.
        /// </summary>
        public DocumentConsts.DocumentType Type { get; set; }

        public DocumentConsts.DocumentDefinitionState State { get; set; }

        public int Version { get; set; }

        public string EncodedName { get; set; }

        public string FileName { get; set; }

        /// <summary>
        /// Document and File are separate byte arrays, and either may be null.
        /// </summary>
        public byte[] Document { get; set; }

        public byte[] File { get; set; }

        public bool MandatoryRead { get; set; }

        public bool MandatoryTest { get; set; }

        /// <summary>
        /// Both dates are nullable, so a definition may carry neither a publication nor a validity
        /// date.
        /// </summary>
        public DateTime? PublicationDate { get; set; }

        public DateTime? ValidityDate { get; set; }

        public bool ContinuousValidation { get; set; }

        public bool AllowShare { get; set; }

        public bool RequireComment { get; set; }

        public bool RequireSignature { get; set; }

        public bool NotifyPublication { get; set; }

        public bool NotifyRevalidation { get; set; }

        public string Code { get; set; }

        public string Description { get; set; }

        public string FolderPath { get; set; }

        public string FilePathTo { get; set; }

        public string FilePathFrom { get; set; }

        public bool IsActive { get; set; }

        public bool IsMonitored { get; set; }

        public bool IsReverse { get; set; }

        public bool IsDuplicated { get; set; }

        public int RuleSetType { get; set; }

        public string ReferenceFolder { get; set; }

        public string DocumentTypeSuggestion { get; set; }
    }
}
