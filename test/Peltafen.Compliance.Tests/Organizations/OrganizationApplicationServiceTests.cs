/*
 * Builds a small unit tree for the session user through IOrganizationUnitAppService, then reads it
 * back through IOrganizationApplicationService. The session user joins Ventas and Norte with one
 * position, and both units get an avatar path and an address. Only the Ventas membership is then
 * flagged as leader, directly in the database. The test expects all three tenant units with their
 * addresses, and expects the user's own units to show an avatar only where the user leads.
 */
using System.Linq;
using System.Threading.Tasks;
using Peltafen.Compliance.Organizations;
using Peltafen.Compliance.Organizations.Dto;
using Xunit;

namespace Peltafen.Compliance.Tests.Organizations
{
    public class OrganizationApplicationServiceTests : ComplianceTestBase
    {
        [Fact]
        public async Task The_current_user_sees_the_tenant_units_and_its_own_with_the_avatar_of_those_it_leads()
        {
            var unitService = Resolve<IOrganizationUnitAppService>();
            var positionId = (await unitService.CreateOrUpdateUserPosition(new EditUserPositionInput { Code = "GER", Name = "Gerente" })).Id;
            var ventas = (await unitService.CreateOrganizationUnit(new CreateOrganizationUnitInput { DisplayName = "Ventas" })).Id;
            var norte = (await unitService.CreateOrganizationUnit(new CreateOrganizationUnitInput { DisplayName = "Norte" })).Id;
            await unitService.CreateOrganizationUnit(new CreateOrganizationUnitInput { DisplayName = "Sur" });
            foreach (var unit in new[] { ventas, norte })
            {
                await unitService.AddUsersToOrganizationUnit(new UsersToOrganizationUnitInput { UserIds = new[] { AbpSession.UserId.Value }, OrganizationUnitId = unit, PositionId = positionId });
                // ParentId 0 is the value the details of a top-level unit carry, as the
                // move-to-root test in OrganizationUnitAppServiceTests shows.
                await unitService.UpdateOrganizationUnitDetails(new EditOrganizationUnitDetailsInput { OrganizationUnitId = unit, ParentId = 0, AvatarPath = "/a/" + unit + ".png", UnitAddress = "Calle " + unit });
            }

            UsingDbContext(c =>
            {
                // Single holds because the session user has exactly one membership row in Ventas.
                c.UserOrganizationUnits.Single(u => u.OrganizationUnitId == ventas).IsLeader = true;
                return c.SaveChanges();
            });
            var service = Resolve<IOrganizationApplicationService>();

            var units = await service.GetOrganizationUnits();
            var mine = await service.GetSessionUserOrganizationUnits();

            Assert.Equal(3, units.Length);
            Assert.Equal(("Norte", "Calle " + norte), units.Where(u => u.Id == norte).Select(u => (u.Name, u.UnitAddress)).Single());
            // The sequence is compared in order, so Norte must come before Ventas even though
            // Ventas was created first; Norte's avatar must read null even though one was saved
            // for it.
            Assert.Equal(new[] { ("Norte", false, null), ("Ventas", true, "/a/" + ventas + ".png") }, mine.Select(u => (u.TextName, u.UserIsLeader, u.AvatarPath)));
        }
    }
}
