/*
 * Serves tenant-side organization-unit data to signed-in users. It joins each organization unit
 * with an optional details row that holds avatar paths and an address. One method lists every unit
 * the repository returns, with its details. The other method lists only the units the session user
 * belongs to, sorted by display name, with a flag for units the user leads. In that list, avatar
 * paths are filled only for units the user leads. Both methods build their results from the same
 * three repositories.
 */
using Abp.Application.Services;
using Abp.Authorization;
using Abp.Domain.Repositories;
using Abp.MultiTenancy;
using Abp.Organizations;
using Abp.Runtime.Session;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;
using Peltafen.Compliance.Organizations.Dto;
using Peltafen.Compliance.OrganizationUnitEx;

namespace Peltafen.Compliance.Organizations
{
    /// <summary>
    /// Callers must be authenticated, and the service is marked for the tenant side of the
    /// multi-tenancy split.
    /// </summary>
    [AbpAuthorize]
    [MultiTenancySide(MultiTenancySides.Tenant)]
    public class OrganizationApplicationService : ComplianceAppServiceBase, IOrganizationApplicationService
    {

        private readonly IRepository<OrganizationUnit, long> _organizationUnitRepository;
        private readonly IRepository<Abp.Authorization.Users.UserOrganizationUnit, long> _userOrganizationUnitRepository;
        /// <summary>
        /// Details rows point to a unit through OrganizationUnitId rather than sharing its key, so
        /// each lookup filters on that column.
        /// </summary>
        private readonly IRepository<OrganizationUnitDetails, long> _organizationUnitDetailsReposiory;

        public OrganizationApplicationService(
            IRepository<OrganizationUnit, long> organizationUnitRepository
            , IRepository<Abp.Authorization.Users.UserOrganizationUnit, long> userOrganizationUnitRepository
            , IRepository<OrganizationUnitDetails, long> organizationUnitDetailsReposiory)
            : base()

        {
            _organizationUnitRepository = organizationUnitRepository;
            _userOrganizationUnitRepository = userOrganizationUnitRepository;
            _organizationUnitDetailsReposiory = organizationUnitDetailsReposiory;
        }

        public async Task<OrganizationUnitDto[]> GetOrganizationUnits()
        {
            // Units are loaded first, and then each one gets a separate details query inside
            // Select, which runs when ToArray enumerates it.
            var orgs = await _organizationUnitRepository.GetAll().ToArrayAsync();
            var items = orgs.Select(item =>
            {
                // A unit without a details row still appears, and its AvatarPath, AvatarThumbPath
                // and UnitAddress are left null.
                var details = _organizationUnitDetailsReposiory.FirstOrDefault(d => d.OrganizationUnitId == item.Id);
                return new OrganizationUnitDto
                { 
                    Id = item.Id,
                    Name = item.DisplayName,
                    AvatarPath = details?.AvatarPath,
                    AvatarThumbPath = details?.AvatarThumbPath, 
                    UnitAddress = details?.UnitAddress
                };
            });
            return items.ToArray();
        }

        public async Task<UserOUnit[]> GetSessionUserOrganizationUnits()
        {
            var userOrganizationUnits = _userOrganizationUnitRepository.GetAll();
            // These two queries are not executed here; they are composed into the unit query below
            // as subqueries and run in one database round trip.
            var userOrganizationUnitIds = userOrganizationUnits.Where(x => x.UserId == AbpSession.UserId).Select(x => x.OrganizationUnitId);
            var userIsLeaderOf = userOrganizationUnits.Where(x => x.UserId == AbpSession.UserId && x.IsLeader == true).Select(x => x.OrganizationUnitId);

            var userOrganizatonUnitList = await _organizationUnitRepository
                .GetAll()
                .Where(x => userOrganizationUnitIds.Contains(x.Id))
                .OrderBy(x => x.DisplayName)
                .Select(od => new UserOUnit 
                { 
                    Id = od.Id,
                    TextName = od.DisplayName,
                    UserIsLeader = userIsLeaderOf.Contains(od.Id),
                    AvatarPath = _organizationUnitDetailsReposiory.GetAll().Where(w => userIsLeaderOf.Contains(w.OrganizationUnitId) && w.OrganizationUnitId == od.Id).Select(s => s.AvatarPath).FirstOrDefault(),
                    AvatarThumbPath = _organizationUnitDetailsReposiory.GetAll().Where(w => userIsLeaderOf.Contains(w.OrganizationUnitId) && w.OrganizationUnitId == od.Id).Select(s => s.AvatarThumbPath).FirstOrDefault() 
                })
                .ToListAsync();

            return userOrganizatonUnitList.ToArray();
        }
    }
}
