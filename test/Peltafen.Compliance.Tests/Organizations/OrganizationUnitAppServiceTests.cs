/*
 * Exercises IOrganizationUnitAppService end to end against the test database, always as the
 * session user except where a test switches it. Units form a tree: each unit has a details row
 * holding its parent, its path of ancestor ids and an optional level. Levels belong to a top-level
 * unit and carry a number. The private helpers create units, positions and levels through the
 * service itself and return their ids, so every test starts from data built by the code under
 * test. Direct database access is used only to seed or inspect what the service offers no call
 * for.
 */
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.Authorization;
using Abp.UI;
using Peltafen.Compliance.Authorization.Roles;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.Organizations;
using Peltafen.Compliance.Organizations.Dto;
using Xunit;

namespace Peltafen.Compliance.Tests.Organizations
{
    public class OrganizationUnitAppServiceTests : ComplianceTestBase
    {
        private readonly IOrganizationUnitAppService _service;

        public OrganizationUnitAppServiceTests()
        {
            // Resolved once per test instance; xUnit builds a new instance for every fact, so no
            // state carries between tests.
            _service = Resolve<IOrganizationUnitAppService>();
        }

        [Fact]
        public async Task Units_are_listed_with_member_and_role_counts_roots_as_empresas_and_by_level()
        {
            var root = await CreateUnit("Acme");
            var child = await CreateUnit("Ventas", root);
            await _service.AddUsersToOrganizationUnit(new UsersToOrganizationUnitInput { UserIds = new[] { AbpSession.UserId.Value }, OrganizationUnitId = child, PositionId = await CreatePosition("GER") });
            await _service.AddRolesToOrganizationUnit(new RolesToOrganizationUnitInput { RoleIds = new[] { UserRoleId() }, OrganizationUnitId = child });
            var levels = await CreateLevels(root, 0);
            await SetLevel(child, root, levels[0]);

            var units = (await _service.GetOrganizationUnits()).Items;
            // Only Ventas has a level assigned, so Single expects the level-aware listing to leave
            // out units without a level.
            var withLevel = Assert.Single((await _service.GetAllOrganizationUnitsWithLevel()).Items);

            Assert.Equal((1, 1), units.Where(u => u.Id == child).Select(u => (u.MemberCount, u.RoleCount)).Single());
            Assert.Equal((0, 0), units.Where(u => u.Id == root).Select(u => (u.MemberCount, u.RoleCount)).Single());
            // GetEmpresas is expected to return only the top-level unit Acme, not its child.
            Assert.Equal(root, Assert.Single((await _service.GetEmpresas()).Items).Id);
            // Level here is the level's number, 0, not its id.
            Assert.Equal(("Ventas", root, 0), (withLevel.DisplayName, withLevel.ParentId, withLevel.Level));
        }

        [Fact]
        public async Task The_tree_is_built_renamed_moved_and_deleted_with_its_details()
        {
            var root = await CreateUnit("Acme");
            var ventas = await CreateUnit("Ventas", root);
            var norte = await CreateUnit("Norte", root);
            var levels = await CreateLevels(root, 0, 1);
            await SetLevel(ventas, root, levels[1]);
            await SetLevel(norte, root, levels[0]);
            await _service.AddUsersToOrganizationUnit(new UsersToOrganizationUnitInput { UserIds = new[] { AbpSession.UserId.Value }, OrganizationUnitId = ventas, PositionId = await CreatePosition("GER") });

            // The rename is done before the move, so the move's result must already carry the new
            // name.
            await _service.UpdateOrganizationUnit(new UpdateOrganizationUnitInput { Id = norte, DisplayName = "Norte 2" });
            var moved = await _service.MoveOrganizationUnit(new MoveOrganizationUnitInput { Id = norte, NewParentId = ventas });
            var details = await GetDetails(norte);
            // The session user is a member of Ventas only, so the leaders offered for Norte are
            // expected to come from its new parent.
            var leaders = await _service.FindLeaders(new FindOrganizationUnitUsersInput { OrganizationUnitId = norte });

            Assert.Equal(("Norte 2", ventas), (moved.DisplayName, moved.ParentId));
            // Norte keeps levels[0] (number 0) even though its new parent Ventas sits at number 1.
            Assert.Equal(("/" + root + "/" + ventas + "/", ventas, levels[0]), (details.Parents, details.ParentId, details.LevelId));
            Assert.Equal(AbpSession.UserId.ToString(), Assert.Single(leaders.Items).Value);

            // Deleting the top-level unit is expected to take its descendants with it, leaving no
            // units listed at all.
            await _service.DeleteOrganizationUnit(new EntityDto<long>(root));

            Assert.Empty((await _service.GetOrganizationUnits()).Items);
            // Details rows are soft-deleted: they remain in the table flagged IsDeleted rather
            // than being removed.
            Assert.True(UsingDbContext(c => c.OrganizationUnitDetails.Where(d => d.OrganizationUnitId == norte || d.OrganizationUnitId == root).All(d => d.IsDeleted)));
        }

        [Fact]
        public async Task A_unit_is_moved_under_a_unit_without_level_and_to_the_root()
        {
            var root = await CreateUnit("Acme");
            var ventas = await CreateUnit("Ventas", root);
            var norte = await CreateUnit("Norte", root);

            await _service.MoveOrganizationUnit(new MoveOrganizationUnitInput { Id = norte, NewParentId = ventas });
            var underVentas = await GetDetails(norte);
            // Leaving NewParentId unset moves the unit to the top of the tree.
            await _service.MoveOrganizationUnit(new MoveOrganizationUnitInput { Id = norte });
            var atRoot = await GetDetails(norte);

            Assert.Equal(("/" + root + "/" + ventas + "/", (long?)ventas, (long?)null), (underVentas.Parents, underVentas.ParentId, underVentas.LevelId));
            // At the top, Parents is just "/", ParentId is 0 rather than null, and the level is
            // cleared.
            Assert.Equal(("/", (long?)0, (long?)null), (atRoot.Parents, atRoot.ParentId, atRoot.LevelId));
            // Once moved to the top, Norte must also be listed as an empresa.
            Assert.Contains(norte, (await _service.GetEmpresas()).Items.Select(u => u.Id));
        }

        [Fact]
        public async Task A_level_change_recomputes_path_level_and_parent_of_the_unit_and_its_children()
        {
            var acme = await CreateUnit("Acme");
            var beta = await CreateUnit("Beta");
            var ventas = await CreateUnit("Ventas", acme);
            var norte = await CreateUnit("Norte", ventas);
            var acmeLevels = await CreateLevels(acme, 0);
            var betaLevels = await CreateLevels(beta, 1, 2);
            // Ventas first gets Acme's level 0; the next call re-levels it under a different
            // top-level unit.
            await SetLevel(ventas, acme, acmeLevels[0]);

            // ParentId still says Acme, but the level belongs to Beta. The test expects Beta to
            // win for the path, the parent in the details and the unit's own ParentId.
            var ventasDetails = await SetLevel(ventas, acme, betaLevels[0]);
            var norteDetails = await GetDetails(norte);

            Assert.Equal(("/" + beta + "/", beta), (ventasDetails.Parents, ventasDetails.ParentId));
            Assert.Equal(beta, (await _service.GetOrganizationUnits()).Items.Single(u => u.Id == ventas).ParentId);
            // Worked case: Ventas now has Beta's level number 1, so its child Norte is expected to
            // get Beta's level number 2 (betaLevels[1]), with its path rebuilt through Beta and
            // Ventas.
            Assert.Equal(("/" + beta + "/" + ventas + "/", ventas, betaLevels[1]), (norteDetails.Parents, norteDetails.ParentId, norteDetails.LevelId));
        }

        [Fact]
        public async Task Members_are_added_with_their_position_found_and_removed()
        {
            var unit = await CreateUnit("Ventas");
            var position = await CreatePosition("GER");
            var userId = AbpSession.UserId.Value;

            // Before Norte has any member, one candidate user matches the filter "adm".
            Assert.Equal(1, (await _service.FindUsers(new FindOrganizationUnitUsersInput { OrganizationUnitId = unit, Filter = "adm" })).TotalCount);
            await _service.AddUsersToOrganizationUnit(new UsersToOrganizationUnitInput { UserIds = new[] { userId }, OrganizationUnitId = unit, PositionId = position });

            Assert.Equal(userId, Assert.Single((await _service.GetOrganizationUnitUsers(new GetOrganizationUnitUsersInput { Id = unit })).Items).Id);
            // OnlyGetMembers switches FindUsers to members; without it, the same unit offers only
            // non-members, so the new member drops out.
            Assert.Equal(1, (await _service.FindUsers(new FindOrganizationUnitUsersInput { OrganizationUnitId = unit, OnlyGetMembers = true })).TotalCount);
            Assert.Equal(0, (await _service.FindUsers(new FindOrganizationUnitUsersInput { OrganizationUnitId = unit })).TotalCount);
            // The position chosen when adding a member is stored in its own row keyed by user,
            // unit and position.
            Assert.True(UsingDbContext(c => c.OrganizationUnitUserPositions.Any(p => p.UserId == userId && p.OrganizationUnitId == unit && p.PositionId == position)));

            await _service.RemoveUserFromOrganizationUnit(new UserToOrganizationUnitInput { UserId = userId, OrganizationUnitId = unit });

            Assert.Equal(0, (await _service.GetOrganizationUnitUsers(new GetOrganizationUnitUsersInput { Id = unit })).TotalCount);
        }

        [Fact]
        public async Task Roles_are_added_offered_only_when_absent_and_removed()
        {
            var unit = await CreateUnit("Ventas");
            var roleId = UserRoleId();

            await _service.AddRolesToOrganizationUnit(new RolesToOrganizationUnitInput { RoleIds = new[] { roleId }, OrganizationUnitId = unit });

            Assert.Equal("User", Assert.Single((await _service.GetOrganizationUnitRoles(new GetOrganizationUnitRolesInput { Id = unit })).Items).Name);
            // Values are role ids as strings; a role already in the unit is not offered for it
            // again.
            Assert.DoesNotContain((await _service.FindRoles(new FindOrganizationUnitRolesInput { OrganizationUnitId = unit })).Items, r => r.Value == roleId.ToString());
            // With no unit given, FindRoles is expected to offer every role of the session tenant.
            Assert.Equal(UsingDbContext(context => context.Roles.Count(r => r.TenantId == AbpSession.TenantId)), (await _service.FindRoles(new FindOrganizationUnitRolesInput())).TotalCount);

            await _service.RemoveRoleFromOrganizationUnit(new RoleToOrganizationUnitInput { RoleId = roleId, OrganizationUnitId = unit });

            Assert.Equal(0, (await _service.GetOrganizationUnitRoles(new GetOrganizationUnitRolesInput { Id = unit })).TotalCount);
        }

        [Fact]
        public async Task Positions_are_created_updated_found_and_deleted()
        {
            var id = await CreatePosition("GER");
            await CreatePosition("VEN");

            // Passing Id updates the existing position; the code stays GER, so the duplicate-code
            // check must not reject a record against itself.
            await _service.CreateOrUpdateUserPosition(new EditUserPositionInput { Id = id, Code = "GER", Name = "Gerente general" });
            // The filter "general" matches only the new name, so the search covers the name and
            // not just the code.
            var found = await _service.FindUserPositions(new PagedAndFilteredInputDto { Filter = "general" });
            await _service.DeleteUserPosition(new EntityDto<long>(id));

            Assert.Equal(id, Assert.Single(found.Items).Id);
            // The result of FindUserPositions was taken before the delete; after it, only VEN
            // remains.
            Assert.Equal("VEN", Assert.Single((await _service.GetAllUserPositions()).Items).Code);
        }

        [Fact]
        public async Task Deleting_a_level_shifts_the_deeper_ones_up_and_hands_its_units_the_parent_level()
        {
            var root = await CreateUnit("Acme");
            var unit = await CreateUnit("Ventas", root);
            var levels = await CreateLevels(root, 0, 1, 2);
            await SetLevel(unit, root, levels[1]);

            // levels[1] is number 1 and is used by Ventas; levels[2] is number 2.
            await _service.DeleteLevel(new EntityDto<long>(levels[1]));

            var remaining = (await _service.FindLevels(new PagedAndFilteredInputDto())).Items;
            // Worked case: with number 1 gone, number 2 moves up to 1, so the remaining levels
            // read (levels[0], 0) and (levels[2], 1), in that order.
            Assert.Equal(new[] { (levels[0], 0), (levels[2], 1) }, remaining.Select(l => (l.Id, l.Level)));
            // Ventas loses its level (LevelId becomes null) but keeps its path under Acme.
            Assert.Equal(("/" + root + "/", null), ((await GetDetails(unit)).Parents, (await GetDetails(unit)).LevelId));
        }

        [Fact]
        public async Task Duplicates_first_levels_and_unknown_levels_are_refused()
        {
            var root = await CreateUnit("Acme");
            var ventas = await CreateUnit("Ventas", root);
            var norte = await CreateUnit("Norte", root);
            var levels = await CreateLevels(root, 0, 1);
            await SetLevel(ventas, root, levels[0]);
            await CreatePosition("GER");

            // A second position with an existing code is refused with this exact message.
            var duplicate = await Assert.ThrowsAsync<UserFriendlyException>(() => _service.CreateOrUpdateUserPosition(new EditUserPositionInput { Code = "GER", Name = "Otro" }));
            // Another level with the name of Acme's existing first level is refused; Level is left
            // unset in this call.
            await Assert.ThrowsAsync<UserFriendlyException>(() => _service.CreateOrUpdateLevel(new EditLevelInput { Name = "L0-" + root, ParentId = root }));
            // levels[0] is the first level and is also in use by Ventas.
            await Assert.ThrowsAsync<UserFriendlyException>(() => _service.DeleteLevel(new EntityDto<long>(levels[0])));
            await Assert.ThrowsAsync<UserFriendlyException>(() => _service.MoveOrganizationUnit(new MoveOrganizationUnitInput { Id = norte, NewParentId = ventas }));
            // levels[1] + 100 names no existing level.
            await Assert.ThrowsAsync<UserFriendlyException>(() => _service.UpdateOrganizationUnitDetails(new EditOrganizationUnitDetailsInput { OrganizationUnitId = norte, LevelId = levels[1] + 100 }));

            Assert.Equal("Ya existe este registro.", duplicate.Message);
            // The refused move leaves Norte under Acme, so the refusal happens before any change
            // is saved.
            Assert.Equal(root, (await GetDetails(norte)).ParentId);
            // Both levels survive the refused create and the refused delete.
            Assert.Equal(2, (await _service.GetAllLevels()).Items.Count);
        }

        [Fact]
        public async Task Levels_are_created_and_deleted_only_with_the_tree_permission()
        {
            var root = await CreateUnit("Acme");
            var levels = await CreateLevels(root, 0, 1);
            var clerk = CreateUser("clerk");
            UsingDbContext(c =>
            {
                // The clerk gets only the organization-units page permission, granted directly as
                // a user setting.
                c.UserPermissions.Add(new UserPermissionSetting { TenantId = AbpSession.TenantId, UserId = clerk, Name = AppPermissions.Pages_Administration_OrganizationUnits, IsGranted = true });
                return c.SaveChanges();
            });

            // Every later call runs as the clerk.
            AbpSession.UserId = clerk;

            await Assert.ThrowsAsync<AbpAuthorizationException>(() => _service.CreateOrUpdateLevel(new EditLevelInput { Name = "L2-" + root, ParentId = root, Level = 2 }));
            await Assert.ThrowsAsync<AbpAuthorizationException>(() => _service.DeleteLevel(new EntityDto<long>(levels[1])));
            // Reading levels is still allowed with that permission alone, and both levels are
            // still there.
            Assert.Equal(2, (await _service.FindLevels(new PagedAndFilteredInputDto())).TotalCount);
        }

        [Fact]
        public async Task Details_answer_their_row_id_and_keep_their_ID_through_an_update()
        {
            var root = await CreateUnit("Acme");
            var unit = await CreateUnit("Ventas", root);
            var rowId = UsingDbContext(c =>
            {
                var details = c.OrganizationUnitDetails.Single(d => d.OrganizationUnitId == unit);
                // ID is a separate string column on the details row, distinct from the Id key; the
                // service offers no call to set it.
                details.ID = "30-1";
                c.SaveChanges();
                return details.Id;
            });

            await SetLevel(unit, root, (await CreateLevels(root, 0))[0]);

            // Updating the level must edit the same details row rather than replace it, and must
            // keep the ID value.
            Assert.Equal(rowId, (await GetDetails(unit)).Id);
            Assert.Equal("30-1", UsingDbContext(c => c.OrganizationUnitDetails.Single(d => d.Id == rowId).ID));
        }

        private async Task<long> CreateUnit(string name, long? parentId = null)
        {
            return (await _service.CreateOrganizationUnit(new CreateOrganizationUnitInput { DisplayName = name, ParentId = parentId })).Id;
        }

        private async Task<long> CreatePosition(string code)
        {
            await _service.CreateOrUpdateUserPosition(new EditUserPositionInput { Code = code, Name = code });
            // CreateOrUpdateUserPosition's result is not used here; the id is found by code, which
            // is unique because duplicate codes are refused.
            return (await _service.GetAllUserPositions()).Items.Single(p => p.Code == code).Id;
        }

        private async Task<long[]> CreateLevels(long parentId, params int[] numbers)
        {
            foreach (var number in numbers)
            {
                // Names follow "L{number}-{parentId}" so that each level can be found again by
                // name below.
                await _service.CreateOrUpdateLevel(new EditLevelInput { Name = "L" + number + "-" + parentId, ParentId = parentId, Level = number });
            }

            var levels = (await _service.GetAllLevels()).Items;
            // Ids are returned in the order of the numbers passed, so levels[i] is the level with
            // numbers[i].
            return numbers.Select(n => levels.Single(l => l.Name == "L" + n + "-" + parentId).Id).ToArray();
        }

        private Task<OrganizationUnitDetailsDto> SetLevel(long unit, long parentId, long levelId)
        {
            // Tests pass the top-level unit as ParentId; the level-change test shows the level's
            // own owner decides the parent.
            return _service.UpdateOrganizationUnitDetails(new EditOrganizationUnitDetailsInput { OrganizationUnitId = unit, ParentId = parentId, LevelId = levelId });
        }

        private Task<OrganizationUnitDetailsDto> GetDetails(long unit)
        {
            return _service.GetOrganizationUnitDetails(new GetOrganizationUnitDetailsInput { OrganizationUnitId = unit });
        }

        private int UserRoleId()
        {
            // The tenant's static User role, read straight from the database.
            return UsingDbContext(c => c.Roles.Single(r => r.TenantId == AbpSession.TenantId && r.Name == StaticRoleNames.Tenants.User).Id);
        }
    }
}
