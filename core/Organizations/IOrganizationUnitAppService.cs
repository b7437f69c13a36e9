/*
 * Application-service contract for the organization tree, its user and role membership, unit
 * details, user positions and levels. Tree edits return the resulting unit DTO. The Find calls
 * take paged, filtered inputs and return pages of name/value pairs. User positions and levels each
 * have a single create-or-update call whose input carries a nullable Id.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.Organizations.Dto;

namespace Peltafen.Compliance.Organizations
{
    public interface IOrganizationUnitAppService : IApplicationService
    {
        Task<ListResultDto<OrganizationUnitDto>> GetOrganizationUnits();

        Task<PagedResultDto<OrganizationUnitUserListDto>> GetOrganizationUnitUsers(GetOrganizationUnitUsersInput input);

        Task<PagedResultDto<OrganizationUnitRoleListDto>> GetOrganizationUnitRoles(GetOrganizationUnitRolesInput input);

        Task<OrganizationUnitDto> CreateOrganizationUnit(CreateOrganizationUnitInput input);

        Task<OrganizationUnitDto> UpdateOrganizationUnit(UpdateOrganizationUnitInput input);

        Task<OrganizationUnitDto> MoveOrganizationUnit(MoveOrganizationUnitInput input);

        /// <summary>
        /// Takes the unit's long key wrapped in EntityDto&lt;long&gt;.
        /// </summary>
        Task DeleteOrganizationUnit(EntityDto<long> input);

        Task RemoveUserFromOrganizationUnit(UserToOrganizationUnitInput input);

        Task RemoveRoleFromOrganizationUnit(RoleToOrganizationUnitInput input);

        /// <summary>
        /// PositionId in the input is optional, so users can be added with or without a position.
        /// </summary>
        Task AddUsersToOrganizationUnit(UsersToOrganizationUnitInput input);

        Task AddRolesToOrganizationUnit(RolesToOrganizationUnitInput input);

        Task<PagedResultDto<NameValueDto>> FindUsers(FindOrganizationUnitUsersInput input);

        Task<PagedResultDto<NameValueDto>> FindRoles(FindOrganizationUnitRolesInput input);

        /// <summary>
        /// Looked up by OrganizationUnitId, not by the details row's own key.
        /// </summary>
        Task<OrganizationUnitDetailsDto> GetOrganizationUnitDetails(GetOrganizationUnitDetailsInput input);

        Task<OrganizationUnitDetailsDto> UpdateOrganizationUnitDetails(EditOrganizationUnitDetailsInput input);

        Task<PagedResultDto<NameValueDto>> FindLeaders(FindOrganizationUnitUsersInput input);

        Task<ListResultDto<UserPositionDto>> GetAllUserPositions();

        Task<PagedResultDto<UserPositionDto>> FindUserPositions(PagedAndFilteredInputDto input);

        Task DeleteUserPosition(EntityDto<long> input);

        Task<UserPositionDto> CreateOrUpdateUserPosition(EditUserPositionInput input);

        Task<ListResultDto<LevelDto>> GetAllLevels();

        Task<PagedResultDto<LevelDto>> FindLevels(PagedAndFilteredInputDto input);

        Task DeleteLevel(EntityDto<long> input);

        Task<LevelDto> CreateOrUpdateLevel(EditLevelInput input);

        Task<ListResultDto<OrganizationUnitDto>> GetEmpresas();

        /// <summary>
        /// Returns flat rows with a numeric ParentId and Level instead of the OrganizationUnitDto
        /// shape.
        /// </summary>
        Task<ListResultDto<OrganizationUnitWithLevelDto>> GetAllOrganizationUnitsWithLevel();
    }
}
