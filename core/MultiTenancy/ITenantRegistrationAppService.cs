/*
 * Tenant sign-up service: registers a tenant from the input, lists the editions to pick from, and
 * fetches a single edition by id.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using Peltafen.Compliance.Editions.Dto;
using Peltafen.Compliance.MultiTenancy.Dto;

namespace Peltafen.Compliance.MultiTenancy
{
    public interface ITenantRegistrationAppService : IApplicationService
    {
        Task<RegisterTenantOutput> RegisterTenant(RegisterTenantInput input);

        Task<EditionsSelectOutput> GetEditionsForSelect();

        Task<EditionSelectDto> GetEdition(int editionId);
    }
}
