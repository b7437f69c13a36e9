/*
 * Declares the tenant administration operations. These cover listing tenants paged or as an Excel
 * file, managing tenant templates, creating, editing and deleting tenants, their features, and
 * unlocking the tenant admin.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.MultiTenancy.Dto;

namespace Peltafen.Compliance.MultiTenancy
{
    public interface ITenantAppService : IApplicationService
    {
        Task<PagedResultDto<TenantListDto>> GetTenants(GetTenantsInput input);

        /// <summary>
        /// Templates come back as a plain list, without paging.
        /// </summary>
        Task<ListResultDto<TenantListDto>> GetTenantsTemplates();

        Task<FileDto> GetTenantsToExcel(GetTenantsInput input);

        /// <summary>
        /// CreateTenantInput is the template input plus an optional TemplateId.
        /// </summary>
        Task CreateTenant(CreateTenantInput input);

        Task CreateTenantTemplate(CreateTenantTemplateInput input);

        /// <summary>
        /// Takes a bare name and template id instead of an input object.
        /// </summary>
        Task UpdateTenantTemplate(string name, int templateId);

        Task<TenantEditDto> GetTenantForEdit(EntityDto input);

        Task UpdateTenant(TenantEditDto input);

        Task DeleteTenant(EntityDto input);

        Task<GetTenantFeaturesEditOutput> GetTenantFeaturesForEdit(EntityDto input);

        Task UpdateTenantFeatures(UpdateTenantFeaturesInput input);

        Task ResetTenantSpecificFeatures(EntityDto input);

        Task UnlockTenantAdmin(EntityDto input);
    }
}
