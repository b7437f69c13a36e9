/*
 * Domain service contract for document definitions and types: creating and editing versions,
 * moving them through validation and publication, sending published documents to users and setting
 * a type's distribution.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Domain.Services;
using Peltafen.Compliance.Documents.Dto;

namespace Peltafen.Compliance.Documents
{
    public interface IDocumentManager : IDomainService
    {
        Task<DocumentDefinition> CreateDocumentDefinition(long documentTypeId, string title, byte[] document, bool mandatoryRead, bool mandatoryTest, DateTime? publicationDate, DateTime? validityDate, bool continuousValidation, bool allowShare, bool requireComment, bool requireSignature, bool notifyPublication, bool notifyRevalidation, DocumentConsts.DocumentType type);

        Task<DocumentDefinition> ModifyDocumentDefition(long documentDefinitionId, string fileName, long documentTypeId, string title, byte[] document, bool mandatoryRead, bool mandatoryTest, DateTime? publicationDate, DateTime? validityDate, bool continuousValidation, bool allowShare, bool requireComment, bool requireSignature, bool notifyPublication, bool notifyRevalidation, DocumentConsts.DocumentType type);

        Task<DocumentDefinition> NewDocumentVersion(long documentDefinitionId);

        /// <summary>
        /// The Id is the DocumentId shared by all versions, and the implementation deletes every
        /// version that carries it.
        /// </summary>
        Task DeleteDocument(long documentId);

        /// <summary>
        /// mandatoryTest comes from the caller; when it is true, the definition must already have
        /// at least one question.
        /// </summary>
        Task SendDocumentToValidate(long documentDefinitionId, bool mandatoryTest);

        Task ValidateDocument(long documentDefinitionId);

        Task RejectDocument(long documentDefinitionId);

        Task SendDocumentToPublish(long documentDefinitionId);

        Task PublishDocument(long documentDefinitionId);

        Task<DocumentType> CreateDocumentType(string documentName, string documentAlias, string documentDescription, long? userId, bool? isGlobal);

        Task SendDocumentsToUsers(List<long> users, DocumentType documentType);

        /// <summary>
        /// Replaces rather than adds to the type's levels and organization units; a null selection
        /// clears them.
        /// </summary>
        Task AllocateDistribution(long documentTypeId, DistributionSelectDto select);
    }
}
