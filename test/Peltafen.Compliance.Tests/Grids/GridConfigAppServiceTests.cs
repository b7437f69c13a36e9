/*
 * Tests the grid layout service: creating, updating, duplicating and deleting layouts, the rule
 * that only the owner may change one, sharing with the tenant, and listing and exporting the
 * visible layouts. A layout belongs to the session user who created it, so the tests switch
 * AbpSession.UserId to act as a second user. The Excel export is read back from the temp file
 * cache with NPOI to check its rows.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Abp.Runtime.Session;
using Abp.UI;
using NPOI.XSSF.UserModel;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Grids;
using Peltafen.Compliance.Grids.Dto;
using Peltafen.Compliance.Storage;
using Xunit;

namespace Peltafen.Compliance.Tests.Grids
{
    public class GridConfigAppServiceTests : ComplianceTestBase
    {
        [Fact]
        public async Task A_layout_is_created_read_updated_duplicated_and_deleted()
        {
            var service = Resolve<IGridConfigAppService>();

            // The owner is taken from the session, not from the input.
            var created = await service.Create(new GridConfigCreateDto { Name = "Compact", MenuItem = "People.Customers", Editable = true, Config = "{\"columns\":[\"name\"]}" });
            // Editable is left out of the update, so it ends false: the update overwrites it
            // instead of keeping the earlier true.
            var updated = await service.Update(new GridConfigUpdateDto { Id = created.Id, Name = "Compacta", MenuItem = "People.Customers", Config = "{}" });
            // The duplicate is made after the update, so it copies the new name and config.
            var copy = await service.Duplicate(created.Id);
            var read = service.Read(created.Id);
            // After the delete, the copy is the only layout still listed.
            await service.Delete(created.Id);

            Assert.Equal(AbpSession.UserId, created.UserId);
            Assert.Equal("Compacta", read.Name);
            Assert.False(updated.Editable);
            Assert.NotEqual(created.Id, copy.Id);
            Assert.Equal(("Compacta", "{}"), (copy.Name, copy.Config));
            Assert.Equal(copy.Id, Assert.Single((await service.GetUserConfigs(new GridConfigListFilterDto())).Items).Id);
        }

        [Fact]
        public async Task A_user_cannot_update_share_or_delete_the_layout_of_another()
        {
            var service = Resolve<IGridConfigAppService>();
            var layout = await service.Create(new GridConfigCreateDto { Name = "Admin layout" });
            // The session switches to a new user, who does not own the layout.
            AbpSession.UserId = CreateUser("ana");

            await Assert.ThrowsAsync<UserFriendlyException>(() => service.Update(new GridConfigUpdateDto { Id = layout.Id, Name = "Ana layout" }));
            await Assert.ThrowsAsync<UserFriendlyException>(() => service.Share(layout.Id, true));
            // A delete by someone other than the owner is not expected to throw, but Read
            // afterwards shows that the layout was kept.
            await service.Delete(layout.Id);

            var stored = service.Read(layout.Id);
            // ShareWithTenant still false shows that the refused Share changed nothing.
            Assert.Equal(("Admin layout", false), (stored.Name, stored.ShareWithTenant));
        }

        [Fact]
        public async Task A_user_lists_the_own_layouts_and_those_others_share_and_exports_them()
        {
            var service = Resolve<IGridConfigAppService>();
            await service.Create(new GridConfigCreateDto { Name = "Admin layout" });
            var tenantId = AbpSession.TenantId;
            var adminId = AbpSession.UserId;
            // The tenant id is captured first and the user is added directly, so the session can
            // switch to ana.
            AbpSession.UserId = UsingDbContext(context =>
            {
                var user = context.Users.Add(new User { TenantId = tenantId, UserName = "ana", Name = "Ana", Surname = "A", EmailAddress = "ana@mail.example" }).Entity;
                context.SaveChanges();
                return user.Id;
            });
            await service.Create(new GridConfigCreateDto { Name = "Ana private" });
            var shared = await service.Create(new GridConfigCreateDto { Name = "Ana shared", Description = "For all" });
            // Only this one of ana's layouts is shared with the tenant.
            await service.Share(shared.Id, true);
            AbpSession.UserId = adminId;

            // The admin sees his own layout and ana's shared one, but not her private one.
            var listed = (await service.GetUserConfigs(new GridConfigListFilterDto())).Items.Select(c => c.Name);
            // The filter "Ana" matches only the shared layout, because ana's private one is not
            // visible to the admin at all.
            var filtered = await service.GetUserConfigs(new GridConfigListFilterDto { Filter = "Ana" });
            // The export returns a token; the file bytes are fetched from the temp file cache with
            // it.
            var file = await service.GetUserConfigsToExcel(new GridConfigListFilterDto());

            Assert.Equal(new[] { "Admin layout", "Ana shared" }, listed.OrderBy(n => n));
            Assert.Equal("Ana shared", Assert.Single(filtered.Items).Name);
            var sheet = new XSSFWorkbook(new MemoryStream(Resolve<ITempFileCacheManager>().GetFile(file.FileToken))).GetSheetAt(0);
            // Three rows: one header and the two visible layouts.
            Assert.Equal(3, sheet.PhysicalNumberOfRows);
            Assert.Equal(new[] { "Admin layout", "Ana shared" }, new[] { sheet.GetRow(1), sheet.GetRow(2) }.Select(r => r.GetCell(0).StringCellValue).OrderBy(n => n));
            // The second column shows "Yes" for a shared layout and the third holds its
            // description.
            Assert.Contains(new[] { sheet.GetRow(1), sheet.GetRow(2) }, r => r.GetCell(1).StringCellValue == "Yes" && r.GetCell(2).StringCellValue == "For all");
        }
    }
}
