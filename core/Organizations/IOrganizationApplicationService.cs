/*
 * Read-only contract that returns plain arrays: all units, and the units of the user in the
 * current session.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using Peltafen.Compliance.Organizations.Dto;

namespace Peltafen.Compliance.Organizations
{
    public interface IOrganizationApplicationService : IApplicationService
    {
        Task<OrganizationUnitDto[]> GetOrganizationUnits();

        Task<UserOUnit[]> GetSessionUserOrganizationUnits();
    }
}
