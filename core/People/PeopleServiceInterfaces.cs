/*
 * Contracts of the people application services: editing and looking up corporate structure
 * members, the supplier due diligence flow, and an empty people service interface. Each derives
 * from IApplicationService, so ABP registers its implementation by convention, and every method
 * returns a task. Corporate structure members are fetched and deleted one at a time by id, while
 * the list is keyed by the legal person's id.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Peltafen.Compliance.People.DueDilligence;
using Peltafen.Compliance.People.Structures;
using Peltafen.Compliance.People.Suppliers;

namespace Peltafen.Compliance.People
{
    public interface ICorporateStructureApplicationService : IApplicationService
    {
        Task<CorporateStructureEditDto> GetCorporateStructureForEdit(EntityDto<long> input);

        Task CreateOrUpdateCorporateStructure(CorporateStructureEditInput input);

        Task<CorporateStructureDto[]> GetCorporateStructureForList(long personaJuridicaId);

        Task<CorporateSructureEditorFindPersonResult> FindPersonByIdentification(FindPersonInput input);

        Task DeleteCorporateStructure(EntityDto<long> input);

        Task<CorporateStructureMembershipDto> GetRelatedPersonMembership(long relatedPersonId);
    }

    public interface IDueDilligenceApplicaionService : IApplicationService
    {
        Task<DueDilligenceActionResult> ForwardSupplierDueDilligenceProcess(DueDilligenceActionEditInput input);

        Task<DueDilligenceProcessDto> GetDueDilligenceProcess(long dueDilligenceProcessId);

        Task<SupplierDueDilligenceFormDto> GetSupplierDueDilligenceFormData(long supplierId);

        /// <summary>
        /// Returns a bool rather than an error, so callers can check an email before they create
        /// the external user.
        /// </summary>
        Task<bool> ValidateEmailForExternalUserCreation(string email);
    }

    public interface IPeopleAppService : IApplicationService
    {
    }
}
