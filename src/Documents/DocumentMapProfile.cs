/*
 * Maps document definitions and documents to their DTOs, and document distribution levels onto
 * themselves.
 */
using System.IO;
using AutoMapper;
using Peltafen.Compliance.Dto;

namespace Peltafen.Compliance.Documents
{
    /// <summary>
    /// A definition's title, publication and validity dates are its Name, StartingDate and EndingDate.
    /// </summary>
    public class DocumentMapProfile : Profile
    {
        public DocumentMapProfile()
        {
            // Description is also taken from Name, so it always equals Title. DocumentType
            // receives the type's id.
            CreateMap<DocumentDefinition, DocumentDefinitionDto>()
                .ForMember(d => d.DocumentType, o => o.MapFrom(s => s.DocumentTypeId))
                .ForMember(d => d.Title, o => o.MapFrom(s => s.Name))
                .ForMember(d => d.Code, o => o.MapFrom(s => s.EncodedName))
                .ForMember(d => d.Description, o => o.MapFrom(s => s.Name))
                .ForMember(d => d.PublicationDate, o => o.MapFrom(s => s.StartingDate))
                .ForMember(d => d.ValidityDate, o => o.MapFrom(s => s.EndingDate));
            CreateMap<Document, DocumentDto>()
                .ForMember(d => d.Extension, o => o.MapFrom(s => Path.GetExtension(s.FileName)));
            // The same-type map lets AutoMapper copy one distribution level onto another instance.
            CreateMap<DocumentDistributionLevel, DocumentDistributionLevel>();
        }
    }
}
