/*
 * Exercises the host-side tenant service against the test database. The constructor signs in as
 * the host admin and resolves the service, so every fact runs with host rights unless it logs in
 * again. Each fact seeds tenants through AddTenant, calls the service, and then checks the result.
 * Some checks read rows straight from the context, which shows what was actually stored. Names
 * sorts the tenancy names of a page, so each filter's result can be compared with a fixed array
 * whatever order the service returns.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.Authorization;
using Peltafen.Compliance.MultiTenancy;
using Peltafen.Compliance.MultiTenancy.Dto;
using Peltafen.Compliance.Storage;
using Xunit;

namespace Peltafen.Compliance.Tests.MultiTenancy
{
    public class TenantAppServiceTests : ComplianceTestBase
    {
        private readonly ITenantAppService _service;

        public TenantAppServiceTests()
        {
            // Logging in before the service is resolved means each call made in the facts carries
            // the host admin's session.
            LoginAsHostAdmin();
            _service = Resolve<ITenantAppService>();
        }

        [Fact]
        public async Task Tenants_are_listed_by_each_filter()
        {
            // Three tenants join the seeded Default tenant: one whose subscription ended
            // yesterday, one with ten days left and a connection string, and one with no edition.
            // All start with edition 1 from AddTenant.
            AddTenant("Expirado", t => { t.SubscriptionEndDateUtc = DateTime.UtcNow.AddDays(-1); t.Services = "Template"; });
            AddTenant("Activo", t => { t.SubscriptionEndDateUtc = DateTime.UtcNow.AddDays(10); t.ConnectionString = "x"; });
            AddTenant("SinEdicion", t => t.EditionId = null);

            // Of the four names, only Activo contains "Act".
            Assert.Equal(new[] { "Activo" }, await Names(new GetTenantsInput { Filter = "Act" }));
            Assert.Equal(new[] { "Expirado" }, await Names(new GetTenantsInput { Services = "Template" }));
            // The expired tenant counts as not paid and the running one as paid. Default and
            // SinEdicion fall into neither group here.
            Assert.Equal(new[] { "Expirado" }, await Names(new GetTenantsInput { SubscriptionPaymentType = SubscriptionPaymentType.NotPaid }));
            Assert.Equal(new[] { "Activo" }, await Names(new GetTenantsInput { SubscriptionPaymentType = SubscriptionPaymentType.Paid }));
            // A future end date puts Activo under both will-expire and still-active for edition 1.
            // Default shows up only as still active, and the expired tenant as neither.
            Assert.Equal(new[] { "Activo" }, await Names(new GetTenantsInput { EditionId = 1, EditionTimeType = SubscribableEditionTimeType.WillBeExpiredEdition }));
            Assert.Equal(new[] { "Activo", "Default" }, await Names(new GetTenantsInput { EditionId = 1, EditionTimeType = SubscribableEditionTimeType.StillActiveEdition }));
            // NonAssignedOne picks only the tenant whose EditionId was cleared to null.
            Assert.Equal(new[] { "SinEdicion" }, await Names(new GetTenantsInput { EditionTimeType = SubscribableEditionTimeType.NonAssignedOne }));
            // Only the tenant given a connection string is expected under the Create method.
            Assert.Equal(new[] { "Activo" }, await Names(new GetTenantsInput { CreateTenantDb = TenantDbCreationMethod.Create }));
            // The page is cut to two rows, but TotalCount still counts all four tenants: the three
            // added ones plus Default.
            Assert.Equal(4, (await _service.GetTenants(new GetTenantsInput { MaxResultCount = 2 })).TotalCount);
        }

        [Fact]
        public async Task The_export_is_an_xlsx_of_every_tenant()
        {
            // The tenant gets Services "Template" and the export asks for "Master", yet both
            // tenants are expected in the sheet.
            AddTenant("Expirado", t => t.Services = "Template");

            var file = await _service.GetTenantsToExcel(new GetTenantsInput { Services = "Master" });

            Assert.EndsWith(".xlsx", file.FileName);
            // The export returns only a token; the bytes come from the temp file cache and are
            // opened as a workbook.
            var sheet = new NPOI.XSSF.UserModel.XSSFWorkbook(new System.IO.MemoryStream(Resolve<ITempFileCacheManager>().GetFile(file.FileToken))).GetSheetAt(0);
            // Rows 0 and 1 are skipped. Reading LastRowNum - 1 rows from index 2 reaches the last
            // row, so a LastRowNum of 3 reads rows 2 and 3. Column 1 is compared with the names,
            // sorted so row order does not matter.
            Assert.Equal(new[] { "Default", "Expirado" }, Enumerable.Range(2, sheet.LastRowNum - 1).Select(r => sheet.GetRow(r).GetCell(1).StringCellValue).OrderBy(n => n));
        }

        [Fact]
        public async Task A_tenant_is_edited_with_its_connection_string_encrypted_and_deleted()
        {
            var id = AddTenant("Cliente");

            var edit = await _service.GetTenantForEdit(new EntityDto(id));
            edit.Name = "Cliente SA";
            edit.ConnectionString = "Host=db;Database=cliente";
            await _service.UpdateTenant(edit);
            // The stored row is read past the service, so its connection string is the raw saved
            // value. The service reads it back on the next line.
            var stored = UsingDbContext(c => c.Tenants.Single(t => t.Id == id));
            var reread = await _service.GetTenantForEdit(new EntityDto(id));
            await _service.DeleteTenant(new EntityDto(id));

            // Services comes back as "Master" even though neither AddTenant nor the edit set it.
            Assert.Equal(("Cliente SA", "Master"), (stored.Name, stored.Services));
            // The stored value differs from the text sent in, while GetTenantForEdit returns the
            // original text, so the service turns it back on read.
            Assert.NotEqual("Host=db;Database=cliente", stored.ConnectionString);
            Assert.Equal("Host=db;Database=cliente", reread.ConnectionString);
            // The row can still be found after DeleteTenant and is only flagged as deleted.
            Assert.True(UsingDbContext(c => c.Tenants.Single(t => t.Id == id).IsDeleted));
        }

        [Fact]
        public async Task A_template_is_created_listed_and_renamed()
        {
            await _service.CreateTenantTemplate(new CreateTenantTemplateInput { TenancyName = "Plantilla", Name = "Plantilla", AdminPassword = "Tpl123qwe", AdminEmailAddress = "a@p.local", IsActive = true, EditionId = 1 });
            var template = Assert.Single((await _service.GetTenantsTemplates()).Items);
            await _service.UpdateTenantTemplate("Plantilla base", template.Id);

            Assert.Equal("Plantilla base", UsingDbContext(c => c.Tenants.Single(t => t.Id == template.Id).Name));
            // A new template comes with the three roles Admin, Leader and User, and at least one
            // user is linked to a role.
            Assert.Equal(new[] { "Admin", "Leader", "User" }, UsingDbContext(c => c.Roles.Where(r => r.TenantId == template.Id).Select(r => r.Name).OrderBy(n => n).ToArray()));
            Assert.True(UsingDbContext(c => c.UserRoles.Any(ur => ur.TenantId == template.Id)));
        }

        [Fact]
        public async Task Tenant_features_are_set_where_they_differ_read_and_reset()
        {
            // Two values are sent, but only Banks is expected to be stored. Clients ends up with
            // no tenant-specific row of its own.
            await _service.UpdateTenantFeatures(new UpdateTenantFeaturesInput { Id = 1, FeatureValues = new() { new NameValueDto("CompliancePlatform.Banks", "false"), new NameValueDto("CompliancePlatform.Clients", "true") } });
            var edit = await _service.GetTenantFeaturesForEdit(new EntityDto(1));
            // The stored feature names are captured before the reset, which clears them.
            var stored = UsingDbContext(c => c.TenantFeatureSettings.Select(f => f.Name).ToArray());
            await _service.ResetTenantSpecificFeatures(new EntityDto(1));

            // The edit view returns the stored value and also lists features that were never set,
            // such as PycModule.
            Assert.Equal("false", edit.FeatureValues.Single(v => v.Name == "CompliancePlatform.Banks").Value);
            Assert.Contains(edit.Features, f => f.Name == "CompliancePlatform.PycModule");
            Assert.Equal(new[] { "CompliancePlatform.Banks" }, stored);
            // The reset leaves no tenant feature rows at all.
            Assert.Empty(UsingDbContext(c => c.TenantFeatureSettings.ToList()));
        }

        [Fact]
        public async Task The_locked_out_admin_of_a_tenant_is_unlocked()
        {
            // The admin of tenant 1 is locked directly in the database, with two failed attempts
            // and a lockout ending five minutes ahead.
            UsingDbContext(c =>
            {
                var admin = c.Users.Single(u => u.TenantId == 1);
                (admin.AccessFailedCount, admin.LockoutEndDateUtc) = (2, DateTime.UtcNow.AddMinutes(5));
                return c.SaveChanges();
            });

            await _service.UnlockTenantAdmin(new EntityDto(1));

            var admin = UsingDbContext(c => c.Users.Single(u => u.TenantId == 1));
            // Unlocking resets both the failure count and the lockout end.
            Assert.Equal((0, null), (admin.AccessFailedCount, admin.LockoutEndDateUtc));
        }

        [Fact]
        public async Task Tenants_are_refused_to_a_tenant_admin()
        {
            // As the Default tenant's admin, every call is refused. That includes a template whose
            // password is one character, so permission is checked before that input is judged.
            LoginAsDefaultTenantAdmin();

            await Assert.ThrowsAsync<AbpAuthorizationException>(() => _service.GetTenants(new GetTenantsInput()));
            await Assert.ThrowsAsync<AbpAuthorizationException>(() => _service.UnlockTenantAdmin(new EntityDto(1)));
            await Assert.ThrowsAsync<AbpAuthorizationException>(() => _service.CreateTenantTemplate(new CreateTenantTemplateInput { TenancyName = "X", Name = "X", AdminPassword = "x", AdminEmailAddress = "x@x.x" }));
        }

        /// <summary>
        /// Name is used as both the tenancy name and the display name. Edition 1 is set before
        /// configure runs, so configure can override it. The id returned is the one assigned by
        /// SaveChanges.
        /// </summary>
        private int AddTenant(string name, Action<Tenant> configure = null)
        {
            return UsingDbContext(c =>
            {
                var tenant = new Tenant(name, name) { EditionId = 1 };
                configure?.Invoke(tenant);
                c.Tenants.Add(tenant);
                c.SaveChanges();
                return tenant.Id;
            });
        }

        private async Task<string[]> Names(GetTenantsInput input)
        {
            // The page size is always raised to 100, overwriting any caller value, so a default
            // page size cannot drop names from the comparison.
            input.MaxResultCount = 100;
            return (await _service.GetTenants(input)).Items.Select(t => t.TenancyName).OrderBy(n => n).ToArray();
        }
    }
}
