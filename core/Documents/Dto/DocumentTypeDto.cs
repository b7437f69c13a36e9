/*
 * Transfer object for a document type, mapped from the DocumentType entity by matching property
 * names.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;

namespace Peltafen.Compliance.Documents.Dto
{
    [AutoMapFrom(typeof(DocumentType))]
    public class DocumentTypeDto : EntityDto<long>
    {
        public string DocumentName { get; set; }

        public string DocumentAlias { get; set; }

        public string DocumentDescription { get; set; }

        public bool? IsGlobal { get; set; }

        public long? UserId { get; set; }

        /// <summary>
        /// DocumentType has no Users member, so this mapping does not fill this array.
        /// </summary>
        public object[] Users { get; set; }
    }
}
