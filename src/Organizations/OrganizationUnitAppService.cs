/*
 * Serves the organization-unit administration screens. It reads and edits the unit tree, its user
 * and role memberships, user positions and a catalogue of levels, and it keeps a companion details
 * row for each unit in step with the tree. Each details row stores a Parents path of ancestor ids
 * such as "/3/7/", the unit's ParentId, a LevelId and two flags. CreateOrganizationUnit,
 * UpdateOrganizationUnit and MoveOrganizationUnit each end by passing a details DTO to
 * UpdateOrganizationUnitDetails, which rebuilds Parents from the unit chain through
 * GetOrganizationUnitParentsAsync and writes the level, parent and flags. Levels form groups that
 * share a ParentId and are numbered by Level, and a unit placed under a parent takes the level in
 * the parent's group numbered one lower.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.Authorization;
using Abp.Authorization.Users;
using Abp.Collections.Extensions;
using Abp.Domain.Repositories;
using Abp.Extensions;
using Abp.Linq.Extensions;
using Abp.Localization;
using Abp.Organizations;
using Abp.UI;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.Authorization;
using Peltafen.Compliance.Authorization.Roles;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.Organizations.Dto;
using Peltafen.Compliance.OrganizationUnitEx;
using Peltafen.Compliance.Commons;

namespace Peltafen.Compliance.Organizations
{
    /// <summary>
    /// This permission applies to the whole service. Methods that change the tree, members or roles
    /// carry their own AbpAuthorize with a narrower permission.
    /// </summary>
    [AbpAuthorize(AppPermissions.Pages_Administration_OrganizationUnits)]
    public class OrganizationUnitAppService : ComplianceAppServiceBase, IOrganizationUnitAppService
    {
        private readonly OrganizationUnitManager _organizationUnitManager;
        private readonly IRepository<OrganizationUnit, long> _organizationUnitRepository;
        private readonly IRepository<UserOrganizationUnit, long> _userOrganizationUnitRepository;
        private readonly IRepository<OrganizationUnitRole, long> _organizationUnitRoleRepository;
        /// <summary>
        /// Holds the companion row for each organization unit, matched by OrganizationUnitId rather
        /// than by its own Id. The Parents path, ParentId, LevelId and flags kept here are what the
        /// level logic below reads and rewrites.
        /// </summary>
        private readonly IRepository<OrganizationUnitDetails, long> _organizationUnitDetailsRepository;
        private readonly IRepository<OrganizationUnitUserPosition, long> _organizationUnitUserPositionRepository;
        private readonly IRepository<UserPosition, long> _userPositionRepository;
        /// <summary>
        /// Level records are grouped by ParentId and ordered by the numeric Level inside a group.
        /// Details rows point at them through LevelId.
        /// </summary>
        private readonly IRepository<Level, long> _organizationUnitLevelRepository;
        private readonly IRepository<Empresa> _empresaRepository;
        private readonly IRepository<Sucursal> _sucursalRepository;
        private readonly RoleManager _roleManager;

        public OrganizationUnitAppService(
            OrganizationUnitManager organizationUnitManager,
            IRepository<OrganizationUnit, long> organizationUnitRepository,
            IRepository<UserOrganizationUnit, long> userOrganizationUnitRepository,
            IRepository<OrganizationUnitRole, long> organizationUnitRoleRepository,
            IRepository<OrganizationUnitDetails, long> organizationUnitDetailsRepository,
            IRepository<OrganizationUnitUserPosition, long> organizationUnitUserPositionRepository,
            IRepository<UserPosition, long> userPositionRepository,
            IRepository<Level, long> organizationUnitLevelRepository,
            IRepository<Empresa> empresaRepository,
            IRepository<Sucursal> sucursalRepository,
            RoleManager roleManager)
        {
            _organizationUnitManager = organizationUnitManager;
            _organizationUnitRepository = organizationUnitRepository;
            _userOrganizationUnitRepository = userOrganizationUnitRepository;
            _organizationUnitRoleRepository = organizationUnitRoleRepository;
            _organizationUnitDetailsRepository = organizationUnitDetailsRepository;
            _organizationUnitUserPositionRepository = organizationUnitUserPositionRepository;
            _userPositionRepository = userPositionRepository;
            _organizationUnitLevelRepository = organizationUnitLevelRepository;
            _empresaRepository = empresaRepository;
            _sucursalRepository = sucursalRepository;
            _roleManager = roleManager;
        }

        /// <summary>
        /// Builds the full tree list with one query for the units and one grouped query each for
        /// member and role counts, so no per-unit queries are made.
        /// </summary>
        public async Task<ListResultDto<OrganizationUnitDto>> GetOrganizationUnits()
        {
            var organizationUnits = await _organizationUnitRepository.GetAllListAsync();

            // The grouping runs in the database, and the result is a dictionary from unit id to
            // the number of membership rows.
            var organizationUnitMemberCounts = await _userOrganizationUnitRepository.GetAll()
                .GroupBy(uou => uou.OrganizationUnitId)
                .ToDictionaryAsync(p => p.Key, p => p.Count());

            var organizationUnitRoleCounts = await _organizationUnitRoleRepository.GetAll()
                .GroupBy(our => our.OrganizationUnitId)
                .ToDictionaryAsync(p => p.Key, p => p.Count());

            return new ListResultDto<OrganizationUnitDto>(
                organizationUnits.OrderBy(ou => ou.DisplayName)
                .Select(ou =>
                {
                    var organizationUnitDto = ObjectMapper.Map<OrganizationUnitDto>(ou);

                    // A unit with no members has no key in the dictionary, so its DTO keeps the
                    // count the mapper gave it.
                    if (organizationUnitMemberCounts.ContainsKey(ou.Id))
                    {
                        organizationUnitDto.MemberCount = organizationUnitMemberCounts[ou.Id];
                    }

                    if (organizationUnitRoleCounts.ContainsKey(ou.Id))
                    {
                        organizationUnitDto.RoleCount = organizationUnitRoleCounts[ou.Id];
                    }


                    return organizationUnitDto;
                }).ToList()
            );
        }

        public async Task<PagedResultDto<OrganizationUnitUserListDto>> GetOrganizationUnitUsers(GetOrganizationUnitUsersInput input)
        {
            // Left as a query and not run on its own, so the Contains below becomes a subquery in
            // the same database call.
            var userIds = _userOrganizationUnitRepository.GetAll()
                .Where(uou => uou.OrganizationUnitId == input.Id)
                .Select(uou => uou.UserId);

            var query = UserManager.GetUsers().Where(u => userIds.Contains(u.Id));
            // Counted before paging so the client gets the total number of members, e.g. 25, while
            // the page holds only MaxResultCount of them.
            var totalCount = await query.CountAsync();
            // Ordering by Name before PageBy gives stable pages, so the same skip count always
            // returns the same users.
            var users = await query
                .OrderBy(u => u.Name)
                .PageBy(input)
                .ToListAsync();

            return new PagedResultDto<OrganizationUnitUserListDto>(
                totalCount,
                users.Select(user => ObjectMapper.Map<OrganizationUnitUserListDto>(user)).ToList()
            );
        }

        /// <summary>
        /// Same pattern as GetOrganizationUnitUsers, applied to the roles linked to the unit and
        /// ordered by DisplayName.
        /// </summary>
        public async Task<PagedResultDto<OrganizationUnitRoleListDto>> GetOrganizationUnitRoles(GetOrganizationUnitRolesInput input)
        {
            var roleIds = _organizationUnitRoleRepository.GetAll()
                .Where(our => our.OrganizationUnitId == input.Id)
                .Select(our => our.RoleId);

            var query = _roleManager.Roles.Where(r => roleIds.Contains(r.Id));
            var totalCount = await query.CountAsync();
            var roles = await query
                .OrderBy(r => r.DisplayName)
                .PageBy(input)
                .ToListAsync();

            return new PagedResultDto<OrganizationUnitRoleListDto>(
                totalCount,
                roles.Select(role => ObjectMapper.Map<OrganizationUnitRoleListDto>(role)).ToList()
            );
        }

        [AbpAuthorize(AppPermissions.Pages_Administration_OrganizationUnits_ManageOrganizationTree)]
        public async Task<OrganizationUnitDto> CreateOrganizationUnit(CreateOrganizationUnitInput input)
        {
            // The unit is created for the current session's tenant, and a null ParentId puts it at
            // the root.
            var organizationUnit =
                new OrganizationUnit(AbpSession.TenantId, input.DisplayName, input.ParentId);

            await _organizationUnitManager.CreateAsync(organizationUnit);

            // Changes are saved at this point so the new unit has a database Id, under which its
            // details row is added. The details lookup below filters on that Id.
            await CurrentUnitOfWork.SaveChangesAsync();
            // Each unit gets exactly one details row at creation. GetOrganizationUnitDetails and
            // UpdateOrganizationUnitDetails look it up by OrganizationUnitId and cannot work
            // without it.
            await _organizationUnitDetailsRepository.InsertAndGetIdAsync(new OrganizationUnitDetails { OrganizationUnitId = organizationUnit.Id });

            var ouDetailInputId = new OrganizationUnitDetailsDto
            {
                OrganizationUnitId = organizationUnit.Id
            };
            // Reads the row just inserted back as a DTO so it can be filled in and sent through
            // UpdateOrganizationUnitDetails.
            var ouDetail = await GetOrganizationUnitDetails(new GetOrganizationUnitDetailsInput(ouDetailInputId));

            // A unit created at the root has no parent row and starts from the root path "/".
            var parentDetail = await GetOrganizationUnitDetails(new GetOrganizationUnitDetailsInput()
            {
                OrganizationUnitId = organizationUnit.ParentId ?? 0
            }) ?? new OrganizationUnitDetailsDto { Parents = "/" };

            // Example: with parent 7 whose Parents is "/3/", the path becomes "/3/" plus "7/",
            // giving "/3/7/". With a parent whose Parents is "/", it becomes "/7/".
            string parents = "/";
            if (parentDetail.Parents != "/")
            {
                parents = parentDetail.Parents;
            }

            parents += organizationUnit.ParentId + "/";

            ouDetail.Parents = parents;
            // For a root unit this takes the OrganizationUnitId of the placeholder DTO, not a real
            // unit id.
            ouDetail.ParentId = parentDetail.OrganizationUnitId;
            // A new unit starts with both flags cleared. UpdateOrganizationUnitDetails may later
            // copy IsInmediateChildren from a parent's row.
            ouDetail.IsInmediateChildren = false;
            ouDetail.IsInmediateParent = false;


            // Persists the details and also rebuilds Parents from the unit chain, because
            // UpdateOrganizationUnitDetails replaces whatever Parents it is given.
            await UpdateOrganizationUnitDetails(ObjectMapper.Map<EditOrganizationUnitDetailsInput>(ouDetail));

            return ObjectMapper.Map<OrganizationUnitDto>(organizationUnit);
        }

        [AbpAuthorize(AppPermissions.Pages_Administration_OrganizationUnits_ManageOrganizationTree)]
        public async Task<OrganizationUnitDto> UpdateOrganizationUnit(UpdateOrganizationUnitInput input)
        {
            // Only the unit entity itself is edited from the input. The details row is then
            // re-saved with its stored values.
            var organizationUnit = await _organizationUnitManager.GetOrganizationUnitById(input.Id);
            ObjectMapper.Map(input, organizationUnit);

            await _organizationUnitManager.UpdateAsync(organizationUnit);

            var organizationUnitDetails = await GetOrganizationUnitDetails(new GetOrganizationUnitDetailsInput()
            {
                OrganizationUnitId = input.Id
            });

            // Sends the stored details unchanged, so UpdateOrganizationUnitDetails mainly rebuilds
            // Parents and re-saves the row. A stored LevelId takes its level branch, and a missing
            // one takes its parent branch.
            await UpdateOrganizationUnitDetails(ObjectMapper.Map<EditOrganizationUnitDetailsInput>(organizationUnitDetails));

            return ObjectMapper.Map<OrganizationUnitDto>(organizationUnit);
        }

        [AbpAuthorize(AppPermissions.Pages_Administration_OrganizationUnits_ManageOrganizationTree)]
        public async Task<OrganizationUnitDto> MoveOrganizationUnit(MoveOrganizationUnitInput input)
        {
            // The manager moves the unit first, so by the time the details are rebuilt the unit's
            // ParentId is already the new parent.
            await _organizationUnitManager.MoveAsync(input.Id, input.NewParentId);

            var organizationUnit = await _organizationUnitManager.GetOrganizationUnitById(input.Id);

            var ouDetailToMove = await GetOrganizationUnitDetails(new GetOrganizationUnitDetailsInput()
            {
                OrganizationUnitId = input.Id
            });

            // Without a new parent the unit moves to the root, which has no details row and the
            // root path "/".
            var ouDetailNewParent = await GetOrganizationUnitDetails(new GetOrganizationUnitDetailsInput()
            {
                OrganizationUnitId = input.NewParentId ?? 0
            }) ?? new OrganizationUnitDetailsDto { Parents = "/" };

            string parents = "/";
            if (ouDetailNewParent.Parents != "/")
            {
                parents = ouDetailNewParent.Parents;
            }

            parents += ouDetailToMove.OrganizationUnitId + "/";

            ouDetailToMove.Parents = parents;
            ouDetailToMove.ParentId = ouDetailNewParent.OrganizationUnitId;

            // Finds the Level record of the new parent. When the parent has no LevelId, nothing
            // matches and parentLevel is null.
            var parentLevel = await _organizationUnitLevelRepository
                .GetAll()
                .Where(w => w.Id == ouDetailNewParent.LevelId)
                .FirstOrDefaultAsync();

            // A parent at Level 0 has no lower level in its group to give the moved unit, so the
            // move is refused. A null parentLevel compares as not equal to 0 and passes.
            if (parentLevel?.Level == 0)
            {
                throw new UserFriendlyException(L("El registro que tratas de mover ya se encuentra en la primera jerarquia.", "El registro que tratas de mover ya se encuentra en la primera jerarquia."));
            }

            // The moved unit takes the level in the parent's level group whose Level is one less
            // than the parent's. A parent at Level 2 gives the child Level 1; a parent without a
            // level (or the root) gives none.
            var newLevel = parentLevel == null ? null : await _organizationUnitLevelRepository
                .GetAll()
                .Where(w => w.ParentId == parentLevel.ParentId && w.Level == parentLevel.Level - 1)
                .FirstOrDefaultAsync();

            ouDetailToMove.LevelId = parentLevel == null ? null : newLevel.Id;

            // UpdateOrganizationUnitDetails saves the new ParentId and LevelId and rebuilds
            // Parents from the unit chain.
            await UpdateOrganizationUnitDetails(ObjectMapper.Map<EditOrganizationUnitDetailsInput>(ouDetailToMove));

            return ObjectMapper.Map<OrganizationUnitDto>(organizationUnit);
        }

        /// <summary>
        /// Deletes depth first. For a chain 1 → 2 → 3, a call on 1 recurses to 2 and then to 3, so
        /// the details of 3, then 2, then 1 are flagged before each unit is deleted.
        /// </summary>
        [AbpAuthorize(AppPermissions.Pages_Administration_OrganizationUnits_ManageOrganizationTree)]
        public async Task DeleteOrganizationUnit(EntityDto<long> input)
        {
            // Loads every unit into memory and filters for the direct children of input.Id.
            var children = _organizationUnitRepository.GetAllList().Where(x => x.ParentId == input.Id);
            foreach (var child in children)
            {
                await DeleteOrganizationUnit(new EntityDto<long>(child.Id));
            }

            var ouToDelete = await _organizationUnitDetailsRepository.FirstOrDefaultAsync(w => w.OrganizationUnitId == input.Id);

            // The details row is flagged with IsDeleted instead of being removed, and it is
            // updated before the unit is deleted through the manager.
            ouToDelete.IsDeleted = true;
            await _organizationUnitDetailsRepository.UpdateAsync(ouToDelete);

            await _organizationUnitManager.DeleteAsync(input.Id);
        }

        [AbpAuthorize(AppPermissions.Pages_Administration_OrganizationUnits_ManageMembers)]
        public async Task RemoveUserFromOrganizationUnit(UserToOrganizationUnitInput input)
        {
            await UserManager.RemoveFromOrganizationUnitAsync(input.UserId, input.OrganizationUnitId);
        }

        [AbpAuthorize(AppPermissions.Pages_Administration_OrganizationUnits_ManageRoles)]
        public async Task RemoveRoleFromOrganizationUnit(RoleToOrganizationUnitInput input)
        {
            await _roleManager.RemoveFromOrganizationUnitAsync(input.RoleId, input.OrganizationUnitId);
        }

        [AbpAuthorize(AppPermissions.Pages_Administration_OrganizationUnits_ManageMembers)]
        public async Task AddUsersToOrganizationUnit(UsersToOrganizationUnitInput input)
        {
            // Each user is added to the unit and also gets a position record for that unit. All
            // users in one call share the same PositionId.
            foreach (var userId in input.UserIds)
            {
                await UserManager.AddToOrganizationUnitAsync(userId, input.OrganizationUnitId);

                var organizationUnitUserPosition = new OrganizationUnitUserPosition(AbpSession.TenantId, userId, input.OrganizationUnitId, (long)input.PositionId);
                await _organizationUnitUserPositionRepository.InsertAsync(organizationUnitUserPosition);
            }
        }

        [AbpAuthorize(AppPermissions.Pages_Administration_OrganizationUnits_ManageRoles)]
        public async Task AddRolesToOrganizationUnit(RolesToOrganizationUnitInput input)
        {
            // Adds each role in turn through the role manager. The roles need no extra records
            // here.
            foreach (var roleId in input.RoleIds)
            {
                await _roleManager.AddToOrganizationUnitAsync(roleId, input.OrganizationUnitId);
            }
        }

        /// <summary>
        /// With a unit id, either the unit's members are listed, or candidates who are not yet
        /// members are listed. Without a unit id, all users are searched. Every result shows
        /// "FullName (email)" as the name and the user id as the value.
        /// </summary>
        [AbpAuthorize(AppPermissions.Pages_Administration_OrganizationUnits_ManageMembers)]
        public async Task<PagedResultDto<NameValueDto>> FindUsers(FindOrganizationUnitUsersInput input)
        {
            if (input.OrganizationUnitId != null)
            {
                var userIdsInOrganizationUnit = _userOrganizationUnitRepository.GetAll()
                    .Where(uou => uou.OrganizationUnitId == input.OrganizationUnitId)
                    .Select(uou => uou.UserId);

                // Members are returned as they are. The active, email-confirmed and text filters
                // used below are not applied in this branch.
                if (input.OnlyGetMembers)
                {
                    var query = UserManager.Users.Where(u => userIdsInOrganizationUnit.Contains(u.Id)).AsNoTracking();

                    var userCount = await query.CountAsync();
                    var users = await query
                            .OrderBy(u => u.Name)
                            .PageBy(input)
                            .ToListAsync();

                    return new PagedResultDto<NameValueDto>(
                        userCount,
                        users.Select(u => new NameValueDto(u.FullName + " (" + u.EmailAddress + ")", u.Id.ToString()))
                        .ToList()
                    );
                }

                // Candidates must be active and have a confirmed email. With no filter text, every
                // such non-member is returned a page at a time.
                if (input.Filter.IsNullOrEmpty())
                {
                    var query = UserManager.Users.Where(u => !userIdsInOrganizationUnit.Contains(u.Id) && u.IsEmailConfirmed == true && u.IsActive).AsNoTracking();
                    var userCount = await query.CountAsync();
                    var users = await query
                    .OrderBy(u => u.Name)
                    .PageBy(input)
                    .ToListAsync();

                    return new PagedResultDto<NameValueDto>(
                        userCount,
                        users.Select(u => new NameValueDto(u.FullName + " (" + u.EmailAddress + ")", u.Id.ToString()))
                        .ToList()
                    );
                }
                else
                {
                    var query = UserManager.Users.Where(u => !userIdsInOrganizationUnit.Contains(u.Id)).AsNoTracking();
                    // The filter text matches a substring of either FullName or UserName.
                    query = query.Where(u => u.IsEmailConfirmed == true && u.IsActive && (u.FullName.Contains(input.Filter) || u.UserName.Contains(input.Filter)));
                    var userCount = await query.CountAsync();
                    var users = await query.OrderBy(u => u.Name)
                    .PageBy(input)
                    .ToListAsync();

                    return new PagedResultDto<NameValueDto>(
                        userCount,
                        users.Select(u => new NameValueDto(u.FullName + " (" + u.EmailAddress + ")", u.Id.ToString()))
                        .ToList()
                    );
                }
            }
            else
            {
                // AsNoTracking is used because these users are only read and projected, never
                // changed.
                var query = UserManager.Users.AsNoTracking();

                if (input.Filter.IsNullOrEmpty())
                {
                    query = query.Where(u => u.IsEmailConfirmed == true && u.IsActive);
                }
                else
                {
                    query = query.Where(u => u.IsEmailConfirmed == true && u.IsActive && (u.FullName.Contains(input.Filter) || u.UserName.Contains(input.Filter)));
                }

                var userCount = await query.CountAsync();
                var users = await query.OrderBy(u => u.Name)
                .PageBy(input)
                .ToListAsync();

                return new PagedResultDto<NameValueDto>(
                    userCount,
                    users.Select(u => new NameValueDto(u.FullName + " (" + u.EmailAddress + ")", u.Id.ToString()))
                    .ToList()
                );
            }
        }

        [AbpAuthorize(AppPermissions.Pages_Administration_OrganizationUnits_ManageRoles)]
        public async Task<PagedResultDto<NameValueDto>> FindRoles(FindOrganizationUnitRolesInput input)
        {
            // With a unit id, only roles not already linked to that unit are offered. Without one,
            // every role is searched.
            if (input.OrganizationUnitId != null)
            {
                var roleIdsInOrganizationUnit = _organizationUnitRoleRepository.GetAll()
                    .Where(uou => uou.OrganizationUnitId == input.OrganizationUnitId)
                    .Select(our => our.RoleId);

                // WhereIf adds the DisplayName substring match only when filter text is given.
                var query = _roleManager.Roles
                    .Where(r => !roleIdsInOrganizationUnit.Contains(r.Id))
                    .WhereIf(!input.Filter.IsNullOrEmpty(), r => r.DisplayName.Contains(input.Filter));

                var roleCount = await query.CountAsync();
                var roles = await query
                    .OrderBy(r => r.DisplayName)
                    .PageBy(input)
                    .ToListAsync();

                return new PagedResultDto<NameValueDto>(
                    roleCount,
                    roles
                        .Select(role => new NameValueDto(role.DisplayName, role.Id.ToString()))
                        .ToList()
                );
            }
            else
            {
                var query = _roleManager.Roles
                 .WhereIf(!input.Filter.IsNullOrEmpty(), r => r.DisplayName.Contains(input.Filter));

                var roleCount = await query.CountAsync();
                var roles = await query
                    .OrderBy(r => r.DisplayName)
                    .PageBy(input)
                    .ToListAsync();

                return new PagedResultDto<NameValueDto>(
                    roleCount,
                    roles
                        .Select(role => new NameValueDto(role.DisplayName, role.Id.ToString()))
                        .ToList()
                );
            }
        }

        /// <summary>
        /// Returns the first details row whose OrganizationUnitId matches. With no match the mapper
        /// receives null, and CreateOrganizationUnit and MoveOrganizationUnit cover that case with
        /// a root placeholder whose Parents is "/".
        /// </summary>
        public async Task<OrganizationUnitDetailsDto> GetOrganizationUnitDetails(GetOrganizationUnitDetailsInput input)
        {
            var ouDetails = await _organizationUnitDetailsRepository
                .GetAll()
                .Where(w => w.OrganizationUnitId == input.OrganizationUnitId)
                .FirstOrDefaultAsync();

            var ouDetailsDto = ObjectMapper.Map<OrganizationUnitDetailsDto>(ouDetails);

            return ouDetailsDto;
        }

        [AbpAuthorize(AppPermissions.Pages_Administration_OrganizationUnits_ManageOrganizationTree)]
        public async Task<OrganizationUnitDetailsDto> UpdateOrganizationUnitDetails(EditOrganizationUnitDetailsInput input)
        {
            // A non-zero details Id takes priority over OrganizationUnitId for the lookup. Either
            // way a missing row raises a user-facing error.
            var organizationUnitDetails = await GetOrganizationUnit(input.Id == 0 ? null : (long?)input.Id, input.OrganizationUnitId);

            // The caller's Parents is always replaced with the path walked up from the unit
            // itself.
            input.Parents = await GetOrganizationUnitParentsAsync(input.OrganizationUnitId);

            // When the caller gives neither a level nor a parent, the stored level is kept, so the
            // call is treated as a level update when one exists.
            if (input.LevelId == null && input.ParentId == null)
            {
                input.LevelId = organizationUnitDetails.LevelId;
            }

            // Level branch: the given level decides the unit's parent, and the parent is taken
            // from the level's ParentId.
            if (input.LevelId != null) // update current level
            {
                // The requested level must exist before anything is changed.
                var ouLevel = await _organizationUnitLevelRepository.FirstOrDefaultAsync(w => w.Id == input.LevelId);

                if (ouLevel == null)
                {
                    throw new UserFriendlyException(L("LevelNotExist", "El nivel no existe."));
                }

                // oldLevelId is set only when the level really changes and the stored level was
                // not null. A first level assigned to a level-less row is treated as a plain
                // update.
                long? oldLevelId = null;
                if (organizationUnitDetails.LevelId != input.LevelId)
                {
                    oldLevelId = organizationUnitDetails.LevelId;
                }

                if (oldLevelId != null)
                {
                    // On a level change the unit is re-parented to the level's ParentId, which is
                    // treated here as an organization unit id.
                    var ou = await _organizationUnitManager.FindByIdAsync(input.OrganizationUnitId);
                    ou.ParentId = ouLevel.ParentId;
                    await _organizationUnitRepository.UpdateAsync(ou);


                    var ouDetailsParent = await _organizationUnitDetailsRepository
                        .GetAll()
                        .Where(w => w.OrganizationUnitId == (long)ou.ParentId)
                        .FirstOrDefaultAsync();

                    if (ouDetailsParent != null)
                    {
                        // The unit takes the IsInmediateChildren flag of its new parent's details
                        // row when that row exists.
                        input.IsInmediateChildren = ouDetailsParent.IsInmediateChildren;
                    }

                    input.ParentId = ouLevel.ParentId;

                    // A ParentId of 0 means the root, so the path is "/" and the flag is cleared.
                    if (ou.ParentId == 0)
                    {
                        input.Parents = "/";
                        input.IsInmediateChildren = false;
                        ObjectMapper.Map(input, organizationUnitDetails);
                    }
                    else
                    {
                        // This single-segment path is temporary. The full chain is written after
                        // the save below.
                        input.Parents = "/" + ouDetailsParent.OrganizationUnitId + "/";

                        ObjectMapper.Map(input, organizationUnitDetails);
                    }
                    await _organizationUnitDetailsRepository.UpdateAsync(organizationUnitDetails);
                }
                else
                {
                    ObjectMapper.Map(input, organizationUnitDetails);
                    await _organizationUnitDetailsRepository.UpdateAsync(organizationUnitDetails);
                }

                // Saved first so the parent change is stored before Parents is rebuilt from the
                // unit chain.
                await CurrentUnitOfWork.SaveChangesAsync();

                organizationUnitDetails.Parents = await GetOrganizationUnitParentsAsync(input.OrganizationUnitId);
                await _organizationUnitDetailsRepository.UpdateAsync(organizationUnitDetails);

                var ouDetailsDto = ObjectMapper.Map<OrganizationUnitDetailsDto>(organizationUnitDetails);

                // oldLevelIdChilds is non-null only when the level changed, and it is the gate for
                // rewriting the children.
                long? oldLevelIdChilds = null;
                if (oldLevelId != null)
                {
                    oldLevelIdChilds = organizationUnitDetails.LevelId;
                    organizationUnitDetails.LevelId = (long)ouDetailsDto.LevelId;
                }

                if (oldLevelIdChilds != null) // Cambio de level
                {
                    // Actualiza hijos
                    var ouDetailsChilds = await _organizationUnitDetailsRepository.GetAll().Where(w => w.ParentId == organizationUnitDetails.OrganizationUnitId).ToListAsync();

                    foreach (var ouDetailsChild in ouDetailsChilds)
                    {
                        // Example: for unit 7 with Parents "/3/" and LevelId 4, each child gets
                        // Parents "/3/7/", ParentId 7 and LevelId 4 + 1 = 5, which is arithmetic
                        // on the level's Id.
                        ouDetailsChild.Parents = ouDetailsDto.Parents + ouDetailsDto.OrganizationUnitId + "/";
                        ouDetailsChild.ParentId = ouDetailsDto.OrganizationUnitId;
                        ouDetailsChild.LevelId = ouDetailsDto.LevelId + 1;

                        await _organizationUnitDetailsRepository.UpdateAsync(ouDetailsChild);
                    }
                }

                // Re-reads the row so the caller gets what was stored, not the in-memory DTO.
                return await GetOrganizationUnitDetails(new GetOrganizationUnitDetailsInput(ouDetailsDto));
            }
            else // update parent will need update level
            {
                // Parent branch: the parent is identified by its unit id. A ParentId of 0 stands
                // for the root and needs no details row.
                var parent = await _organizationUnitDetailsRepository.FirstOrDefaultAsync(w => w.OrganizationUnitId == input.ParentId);

                if (parent == null && input.ParentId != 0)
                {
                    throw new UserFriendlyException(L("OrganizationUnitNotExist", "La unidad organizacional padre no existe."));
                }

                long? oldParentId = null;
                // oldParentId is set only when the stored ParentId differs and was not null.
                // Otherwise the row is re-saved with the parent and flags normalized.
                if (organizationUnitDetails.ParentId != input.ParentId)   // Change parent
                {
                    oldParentId = organizationUnitDetails.ParentId;
                }

                if (oldParentId != null)
                {
                    // Moving to the root clears the level, both flags and the unit's parent, and
                    // sets ParentId to 0 on its details row.
                    if (input.ParentId == 0) // Root level
                    {
                        /// Master node
                        input.Parents = "/";
                        // Moving to the root clears the level, both flags and the unit's parent,
                        // and sets ParentId to 0 on its details row.
                        input.LevelId = null;
                        input.IsInmediateChildren = false;
                        input.IsInmediateParent = false;
                        input.ParentId = 0;


                        var ou = await _organizationUnitManager.FindByIdAsync(input.OrganizationUnitId);
                        ou.ParentId = null;
                        await _organizationUnitRepository.UpdateAsync(ou);
                    }
                    else
                    {
                        /// Regular node

                        var ou = await _organizationUnitManager.FindByIdAsync(input.OrganizationUnitId);
                        // A regular node is re-parented on the unit entity first, and then its
                        // level is derived from the new parent's details.
                        ou.ParentId = input.ParentId;
                        await _organizationUnitRepository.UpdateAsync(ou);

                        var ouDetailsParent = await _organizationUnitDetailsRepository.GetAll().Where(w => w.OrganizationUnitId == (long)ou.ParentId).FirstOrDefaultAsync();

                        // The new level is one Level below the parent's level within the parent's
                        // level group. A parent at Level 3 gives Level 2; a parent without a level
                        // gives none.
                        var parentLevel = await _organizationUnitLevelRepository.GetAll().Where(w => w.Id == ouDetailsParent.LevelId).FirstOrDefaultAsync();

                        var newLevel = parentLevel == null ? null : await _organizationUnitLevelRepository.GetAll()
                            .Where(w => w.ParentId == parentLevel.ParentId && w.Level == parentLevel.Level - 1)
                            .FirstOrDefaultAsync();

                        // The child copies the parent's IsInmediateChildren flag, and its ParentId
                        // is taken from the parent's details row.
                        input.IsInmediateChildren = ouDetailsParent.IsInmediateChildren;
                        input.LevelId = parentLevel == null ? null : newLevel.Id;
                        input.ParentId = ouDetailsParent.OrganizationUnitId;
                        input.Parents = await GetOrganizationUnitParentsAsync(input.OrganizationUnitId);
                    }
                }
                else
                {
                    // This branch is reached only with no level, so clearing LevelId and the flags
                    // keeps the row level-free. A missing parent row yields ParentId 0.
                    input.Parents = await GetOrganizationUnitParentsAsync(input.OrganizationUnitId);
                    input.ParentId = parent?.OrganizationUnitId ?? 0;

                    input.LevelId = null;
                    input.IsInmediateChildren = false;
                    input.IsInmediateParent = false;
                }

                // Copies every prepared input field onto the tracked entity before it is updated.
                ObjectMapper.Map(input, organizationUnitDetails);

                await _organizationUnitDetailsRepository.UpdateAsync(organizationUnitDetails);

                var ouDetailsDto = ObjectMapper.Map<OrganizationUnitDetailsDto>(organizationUnitDetails);

                // Children are rewritten only when the parent changed and the unit ended up with a
                // level. A move to the root leaves LevelId null and skips them.
                long? oldLevelIdChilds = null;
                if (oldParentId != null)
                {
                    oldLevelIdChilds = organizationUnitDetails.LevelId;
                    organizationUnitDetails.LevelId = ouDetailsDto.LevelId;
                }

                if (oldLevelIdChilds != null) // Cambio de level
                {
                    // Actualiza hijos
                    var odDetailsChilds = await _organizationUnitDetailsRepository.GetAll().Where(w => w.ParentId == organizationUnitDetails.OrganizationUnitId).ToListAsync();

                    foreach (var ouDetailsChild in odDetailsChilds)
                    {
                        // Example: for unit 12 with Parents "/5/" and LevelId 6, each direct child
                        // becomes Parents "/5/12/", ParentId 12 and LevelId 7.
                        ouDetailsChild.Parents = ouDetailsDto.Parents + ouDetailsDto.OrganizationUnitId + "/";
                        ouDetailsChild.ParentId = ouDetailsDto.OrganizationUnitId;
                        ouDetailsChild.LevelId = ouDetailsDto.LevelId + 1;

                        await _organizationUnitDetailsRepository.UpdateAsync(ouDetailsChild);
                    }

                }

                return await GetOrganizationUnitDetails(new GetOrganizationUnitDetailsInput(ouDetailsDto));
            }
        }

        /// <summary>
        /// Lists leader candidates. For a given unit these are the members of its parent unit,
        /// taken from the unit's details ParentId.
        /// </summary>
        [AbpAuthorize(AppPermissions.Pages_Administration_OrganizationUnits_ManageOrganizationTree)]
        public async Task<PagedResultDto<NameValueDto>> FindLeaders(FindOrganizationUnitUsersInput input)
        {
            if (input.OrganizationUnitId != null)
            {
                // The row read here belongs to the unit itself. Only its ParentId is used, to find
                // the parent's members.
                var parent = await GetOrganizationUnitDetails(new GetOrganizationUnitDetailsInput()
                {
                    OrganizationUnitId = (long)input.OrganizationUnitId
                });

                var userIdsInOrganizationUnit = _userOrganizationUnitRepository.GetAll()
                    .Where(uou => uou.OrganizationUnitId == parent.ParentId)
                    .Select(uou => uou.UserId);

                // The parent's members are returned with no filter text and no active or email
                // check.
                var query = UserManager.Users.Where(u => userIdsInOrganizationUnit.Contains(u.Id));
                var userCount = await query.CountAsync();
                var users = await query
                    .OrderBy(u => u.Name)
                    .PageBy(input)
                    .ToListAsync();

                return new PagedResultDto<NameValueDto>(
                    userCount,
                    users.Select(u => new NameValueDto(u.FullName + " (" + u.EmailAddress + ")", u.Id.ToString()))
                    .ToList()
                );
            }
            else
            {
                // Without a unit id, every active user with a confirmed email is searched,
                // optionally by FullName or UserName substring.
                var query = UserManager.Users;

                if (input.Filter.IsNullOrEmpty())
                {
                    query = query.Where(u => u.IsEmailConfirmed == true && u.IsActive);
                }
                else
                {
                    query = query.Where(u => u.IsEmailConfirmed == true && u.IsActive && (u.FullName.Contains(input.Filter) || u.UserName.Contains(input.Filter)));
                }

                var userCount = await query.CountAsync();
                var users = await query.OrderBy(u => u.Name)
                    .PageBy(input)
                    .ToListAsync();

                return new PagedResultDto<NameValueDto>(
                    userCount,
                    users.Select(u => new NameValueDto(u.FullName + " (" + u.EmailAddress + ")", u.Id.ToString()))
                    .ToList()
                );
            }
        }

        [AbpAuthorize(AppPermissions.Pages_Administration_OrganizationUnits_ManageMembers)]
        public async Task<ListResultDto<UserPositionDto>> GetAllUserPositions()
        {
            // Loads all positions and sorts them by Code in memory. The mapping adds no fields of
            // its own.
            var userPositions = await _userPositionRepository.GetAllListAsync();

            return new ListResultDto<UserPositionDto>(
                userPositions.OrderBy(ou => ou.Code)
                .Select(ou =>
                {
                    var userPositionDto = ObjectMapper.Map<UserPositionDto>(ou);


                    return userPositionDto;
                }).ToList()
            );
        }

        public async Task<PagedResultDto<UserPositionDto>> FindUserPositions(PagedAndFilteredInputDto input)
        {
            // Filters on Name but orders by Code, so a page may list positions whose codes are not
            // adjacent in the full list.
            var query = _userPositionRepository.GetAll()
                    .WhereIf(!input.Filter.IsNullOrEmpty(), r => r.Name.Contains(input.Filter));

            var userPositionsCount = await query.CountAsync();
            var userPositions = await query
                .OrderBy(r => r.Code)
                .PageBy(input)
                .ToListAsync();

            return new PagedResultDto<UserPositionDto>(
                    userPositionsCount,
                    userPositions
                        .Select(up =>
                        {
                            var userPositionDto = ObjectMapper.Map<UserPositionDto>(up);


                            return userPositionDto;
                        }).ToList()
                );
        }

        [AbpAuthorize(AppPermissions.Pages_Administration_OrganizationUnits_ManageMembers)]
        public async Task DeleteUserPosition(EntityDto<long> input)
        {
            await _userPositionRepository.DeleteAsync(input.Id);
        }

        [AbpAuthorize(AppPermissions.Pages_Administration_OrganizationUnits_ManageMembers)]
        public async Task<UserPositionDto> CreateOrUpdateUserPosition(EditUserPositionInput input)
        {
            UserPosition userPosition;

            // A null Id means create. The Code must not already be used, and this check runs only
            // when creating.
            if (input.Id == null)
            {
                userPosition = await _userPositionRepository.FirstOrDefaultAsync(w => w.Code == input.Code);
                if (userPosition != null)
                {
                    throw new UserFriendlyException(L("YaExisteEntidad", "Ya existe este registro."));
                }
            }
            else
            {
                // An update requires the position to exist, otherwise a user-facing error is
                // raised.
                userPosition = await _userPositionRepository.FirstOrDefaultAsync((long)input.Id);
                if (userPosition == null)
                {
                    throw new UserFriendlyException(L("NoExisteEntidad", "El registro no existe."));
                }

            }

            // For a new record the mapper receives a null destination, and the mapped result is
            // what InsertOrUpdateAsync stores.
            userPosition = ObjectMapper.Map(input, userPosition);
            await _userPositionRepository.InsertOrUpdateAsync(userPosition);

            return ObjectMapper.Map<UserPositionDto>(userPosition);
        }

        [AbpAuthorize(AppPermissions.Pages_Administration_OrganizationUnits_ManageOrganizationTree)]
        public async Task<ListResultDto<LevelDto>> GetAllLevels()
        {
            // Returns every level sorted by Name in memory, across all groups.
            var levels = await _organizationUnitLevelRepository.GetAllListAsync();

            return new ListResultDto<LevelDto>(
                levels.OrderBy(ou => ou.Name)
                .Select(ou =>
                {
                    var levelDto = ObjectMapper.Map<LevelDto>(ou);


                    return levelDto;
                }).ToList()
            );
        }

        public async Task<PagedResultDto<LevelDto>> FindLevels(PagedAndFilteredInputDto input)
        {
            var query = _organizationUnitLevelRepository.GetAll()
                    .WhereIf(!input.Filter.IsNullOrEmpty(), r => r.Name.Contains(input.Filter));

            var levelCount = await query.CountAsync();
            // Sorting by ParentId and then Level keeps each group together in ascending order,
            // e.g. (1,0), (1,1), (2,0), (2,1).
            var levels = await query
                .OrderBy(r => r.ParentId)
                .ThenBy(r => r.Level)
                .PageBy(input)
                .ToListAsync();

            return new PagedResultDto<LevelDto>(
                    levelCount,
                    levels
                        .Select(up =>
                        {
                            var levelDto = ObjectMapper.Map<LevelDto>(up);


                            return levelDto;
                        }).ToList()
                );
        }

        [AbpAuthorize(AppPermissions.Pages_Administration_OrganizationUnits_ManageOrganizationTree)]
        public async Task DeleteLevel(EntityDto<long> input)
        {
            var organizationUnitLevel = await _organizationUnitLevelRepository.FirstOrDefaultAsync(input.Id);

            // Level 0 heads its group and cannot be deleted.
            if (organizationUnitLevel.Level == 0)
            {
                throw new UserFriendlyException(L("No se puede borrar.", "No se puede borrar el primer nivel."));
            }

            // Levels above the deleted one in the same group move down by one. Deleting Level 1
            // from a group holding 0, 1, 2 and 3 turns 2 into 1 and 3 into 2.
            var childLevels = await _organizationUnitLevelRepository.GetAll().Where(w => w.ParentId == organizationUnitLevel.ParentId && w.Level > organizationUnitLevel.Level).ToListAsync();
            foreach (var childLevel in childLevels)
            {
                childLevel.Level = childLevel.Level - 1;
                childLevel.ParentId = organizationUnitLevel.ParentId;

                await _organizationUnitLevelRepository.UpdateAsync(childLevel);
                // Each shifted level is saved immediately inside the loop.
                await CurrentUnitOfWork.SaveChangesAsync();
            }

            // Every details row that used the deleted level is re-pointed before the level itself
            // is removed.
            var organizationUnitDetails = await _organizationUnitDetailsRepository.GetAll().Where(w => w.LevelId == input.Id).ToListAsync();
            foreach (var organizationUnitDetail in organizationUnitDetails)
            {
                var ou = await _organizationUnitManager.FindByIdAsync(organizationUnitDetail.OrganizationUnitId);

                if (ou != null)
                {
                    // The unit takes its parent's LevelId and ParentId. For unit 9 under 7, where
                    // 7 has Parents "/3/", the path becomes "/3/7/".
                    var organizationUnitDetailsParent = await _organizationUnitDetailsRepository.GetAll().Where(w => w.OrganizationUnitId == ou.ParentId).FirstOrDefaultAsync();

                    if (organizationUnitDetailsParent != null)
                    {
                        organizationUnitDetail.ParentId = organizationUnitDetailsParent.OrganizationUnitId;
                        organizationUnitDetail.LevelId = organizationUnitDetailsParent.LevelId;
                        organizationUnitDetail.Parents = organizationUnitDetailsParent.Parents + ou.ParentId + "/";
                    }
                    else
                    {
                        // With no parent details row, the unit's row is reset to the root:
                        // ParentId 0, no level and path "/".
                        organizationUnitDetail.ParentId = 0;
                        organizationUnitDetail.LevelId = null;
                        organizationUnitDetail.Parents = "/";
                    }


                    await _organizationUnitDetailsRepository.UpdateAsync(organizationUnitDetail);
                    await CurrentUnitOfWork.SaveChangesAsync();
                }
            }


            // The level is deleted only after its dependants have been moved or re-pointed.
            await _organizationUnitLevelRepository.DeleteAsync(input.Id);
        }

        [AbpAuthorize(AppPermissions.Pages_Administration_OrganizationUnits_ManageOrganizationTree)]
        public async Task<LevelDto> CreateOrUpdateLevel(EditLevelInput input)
        {
            Level level;

            // A null Id means create, and the Name must be unique. The Name check is not repeated
            // on update.
            if (input.Id == null)
            {
                level = await _organizationUnitLevelRepository.FirstOrDefaultAsync(w => w.Name == input.Name);

                if (level != null)
                {
                    throw new UserFriendlyException(L("YaExisteEntidad", "Ya existe este registro."));
                }
            }
            else
            {
                level = await _organizationUnitLevelRepository.FirstOrDefaultAsync((long)input.Id);
                if (level == null)
                {
                    throw new UserFriendlyException(L("NoExisteEntidad", "El registro no existe."));
                }

                // ParentId is the key that groups levels, and FindLevels and DeleteLevel filter on
                // it. On update it is set to the level's own Id before the input is mapped over
                // the entity.
                level.ParentId = level.Id;
            }

            level = ObjectMapper.Map(input, level);

            await _organizationUnitLevelRepository.InsertOrUpdateAsync(level);

            return ObjectMapper.Map<LevelDto>(level);
        }

        /// <summary>
        /// Builds the ancestor path of a unit from the tree itself, not from details rows. An id of
        /// 0 or a root unit gives "/".
        /// </summary>
        private async Task<string> GetOrganizationUnitParentsAsync(long organizationUnitId)
        {
            if (organizationUnitId == 0)
            {
                return "/";
            }

            var parents = "/";
            var ou = await _organizationUnitManager.FindByIdAsync(organizationUnitId);

            if (ou.ParentId == 0)
            {
                return await Task.FromResult(parents);
            }

            // The chain is walked upward and each id is put in front, so a unit under 7, where 7
            // is under 3, gives "/3/7/", the order that CreateOrganizationUnit builds.
            while ((ou.ParentId ?? 0) != 0)
            {

                parents = "/" + ou.ParentId + parents;
                ou = await _organizationUnitManager.FindByIdAsync((long)ou.ParentId);

                // If an ancestor cannot be found, the path built so far is returned.
                if (ou == null)
                {
                    break;
                }

            }

            return await Task.FromResult(parents);
        }

        /// <summary>
        /// Finds a details row by its own Id, or failing that by OrganizationUnitId. It returns
        /// null only when both are null.
        /// </summary>
        private async Task<OrganizationUnitDetails> GetOrganizationUnit(long? id = null, long? organizationUnitId = null)
        {
            if (id != null)
            {
                var organizationUnitDetails = await _organizationUnitDetailsRepository.FirstOrDefaultAsync((long)id);

                if (organizationUnitDetails == null)
                {
                    throw new UserFriendlyException(L("OrganizationUnitNotExist", "La unidad organizacional no existe."));
                }

                return organizationUnitDetails;
            }

            if (organizationUnitId != null)
            {
                var organizationUnitDetails = await _organizationUnitDetailsRepository.GetAll().Where(w => w.OrganizationUnitId == (long)organizationUnitId).FirstOrDefaultAsync();

                if (organizationUnitDetails == null)
                {
                    throw new UserFriendlyException(L("OrganizationUnitNotExist", "La unidad organizacional no existe."));
                }

                return organizationUnitDetails;
            }

            return null;
        }

        /// <summary>
        /// Returns only the top-level units, those whose ParentId is null, sorted by DisplayName.
        /// </summary>
        public async Task<ListResultDto<OrganizationUnitDto>> GetEmpresas()
        {
            var organizationUnits = await _organizationUnitRepository.GetAll().Where(w => w.ParentId == null).ToListAsync();

            return new ListResultDto<OrganizationUnitDto>(
                organizationUnits.OrderBy(ou => ou.DisplayName)
                .Select(ou =>
                {
                    var organizationUnitDto = ObjectMapper.Map<OrganizationUnitDto>(ou);

                    return organizationUnitDto;
                }).ToList()
            );
        }

        /// <summary>
        /// Lists every unit that has a level, grouped by ascending Level number across all level
        /// groups. Units with no LevelId never appear.
        /// </summary>
        public async Task<ListResultDto<OrganizationUnitWithLevelDto>> GetAllOrganizationUnitsWithLevel()
        {
            var organizationUnits = new List<OrganizationUnitWithLevelDto>();
            var levels = await _organizationUnitLevelRepository.GetAll().OrderBy(o => o.Level).ToListAsync();

            foreach (var level in levels)
            {
                // One query per level finds the details rows that point at it, and then one query
                // per row reads the unit.
                var organizationUnitsDetails = await _organizationUnitDetailsRepository.GetAll().Where(w => w.LevelId == level.Id).ToListAsync();

                foreach (var child in organizationUnitsDetails)
                {
                    var ou = await _organizationUnitRepository.FirstOrDefaultAsync(w => w.Id == child.OrganizationUnitId);

                    // Details rows whose unit no longer exists are skipped.
                    if (ou == null)
                    {
                        continue;
                    }

                    // The first value is the details row Id, not the unit Id. A root unit reports
                    // parent 0, and the level is its numeric Level, not its record Id.
                    var ouWithLevel = new OrganizationUnitWithLevelDto(child.Id, ou.ParentId == null ? 0 : (long)ou.ParentId, ou.DisplayName, level.Level);

                    organizationUnits.Add(ouWithLevel);
                }
            }

            return new ListResultDto<OrganizationUnitWithLevelDto>(organizationUnits);
        }
    }
}
