/*
 * Carries one stored document, tied to a definition and a document type, with its file as text and
 * its deletion details, as an ABP entity DTO keyed by a long id.
 */
using System;
using Abp.Application.Services.Dto;
using static Peltafen.Compliance.Shared.DocumentConsts;

namespace Peltafen.Compliance.Dto
{
    public class DocumentDto : EntityDto<long>
    {
        public long DocumentDefinitionId { get; set; }

        public long DocumentTypeId { get; set; }

        public DocumentState DocumentState { get; set; }

        public DateTime Created { get; set; }

        public DateTime Edited { get; set; }

        public string Description { get; set; }

        public string DocumentTypeCode { get; set; }

        /// <summary>
        /// The file is a string here, unlike the byte arrays of the definition DTO.
        /// </summary>
        public string File { get; set; }

        public string FileName { get; set; }

        public string Extension { get; set; }

        public string MimeType { get; set; }

        public bool IsDeleted { get; set; }

        public string DeleterUserName { get; set; }
    }
}
