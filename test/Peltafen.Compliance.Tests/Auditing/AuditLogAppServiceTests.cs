/*
 * Exercises the audit log service end to end: real audited calls, seeded rows, entity change
 * history and permission checks. Each test produces audit or entity-change records, either by
 * calling other application services or by writing rows directly through UsingDbContext. It then
 * reads them back through GetAuditLogs, the entity-change queries and the Excel exports. The
 * exports are parsed with NPOI so row counts, cell text and cell formats can be checked, and the
 * Log helper builds seeded rows for the session's tenant.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Abp.Auditing;
using Abp.Authorization;
using Abp.Events.Bus.Entities;
using Abp.UI;
using NPOI.XSSF.UserModel;
using Peltafen.Compliance.Auditing;
using Peltafen.Compliance.Auditing.Dto;
using Peltafen.Compliance.Authorization.Users.Profile;
using Peltafen.Compliance.Authorization.Users.Profile.Dto;
using Peltafen.Compliance.Organizations;
using Peltafen.Compliance.Organizations.Dto;
using Peltafen.Compliance.Timing;
using Peltafen.Compliance.Timing.Dto;
using Xunit;

namespace Peltafen.Compliance.Tests.Auditing
{
    public class AuditLogAppServiceTests : ComplianceTestBase
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so this service is resolved
        /// afresh for every test.
        /// </summary>
        private readonly IAuditLogAppService _service;

        public AuditLogAppServiceTests()
        {
            _service = Resolve<IAuditLogAppService>();
        }

        [Fact]
        public async Task Audited_calls_are_listed_with_the_user_name_and_exported()
        {
            // Two audited calls are made, one that succeeds and one that throws, so the log ends
            // up with one row with an exception and one without.
            await Resolve<ITimingAppService>().GetTimezones(new GetTimezonesInput());
            // The wrong current password makes ChangePassword throw; the call is still audited,
            // and that is what gives its row an exception.
            await Assert.ThrowsAsync<UserFriendlyException>(() => Resolve<IProfileAppService>().ChangePassword(new ChangePasswordInput { CurrentPassword = "wrong", NewPassword = "newPass1" }));

            // An empty input applies no filters, so both rows are returned.
            var logs = await _service.GetAuditLogs(new GetAuditLogsInput());
            // HasException = true limits the export to the failed call.
            var file = await _service.GetAuditLogsToExcel(new GetAuditLogsInput { HasException = true });

            Assert.Equal(2, logs.TotalCount);
            // The later ChangePassword call is listed first, so the list runs newest first; both
            // rows carry the session user's name.
            Assert.Equal(new[] { ("ProfileAppService", "ChangePassword", "admin", true), ("TimingAppService", "GetTimezones", "admin", false) },
                logs.Items.Select(l => (l.ServiceName, l.MethodName, l.UserName, l.Exception != null)));
            // Row 0 of the sheet is the header and LastRowNum is zero-based, so a LastRowNum of 1
            // means exactly one data row, found at row 1.
            var sheet = new XSSFWorkbook(new MemoryStream(file.FileContent)).GetSheetAt(0);
            Assert.Equal(("ChangePassword", 1), (sheet.GetRow(1).GetCell(3).StringCellValue, sheet.LastRowNum));
            // Column 0 holds the execution time and carries a date format, while column 4 keeps
            // the General format.
            Assert.Equal(("dd/mm/yyyy", "General"), (sheet.GetRow(1).GetCell(0).CellStyle.GetDataFormatString(), sheet.GetRow(1).GetCell(4).CellStyle.GetDataFormatString()));
        }

        [Fact]
        public async Task Audit_logs_are_filtered_by_user_service_method_duration_error_and_dates_and_paged()
        {
            // This is the fixed base time; the seeded rows sit at +0h, +2h and +1 day from it, so
            // the date window below can pick out only the middle row.
            var time = new DateTime(2024, 5, 1, 10, 0, 0);
            UsingDbContext(context =>
            {
                // The third row has no user and an empty exception string; the HasException =
                // false query still counts it as error-free.
                context.AuditLogs.AddRange(
                    Log(AbpSession.UserId, "Peltafen.Compliance.Timing.TimingAppService", "GetTimezones", 10, time, null),
                    Log(AbpSession.UserId, "Peltafen.Compliance.Authorization.Users.Profile.ProfileAppService", "ChangePassword", 500, time.AddHours(2), "boom"),
                    Log(null, "Peltafen.Compliance.Timing.TimingAppService", "GetTimezoneComboboxItems", 50, time.AddDays(1), ""));
                return context.SaveChanges();
            });

            // This local helper returns only the method names in the service's order, so each
            // assertion checks both which rows pass a filter and their order.
            async Task<string[]> Methods(GetAuditLogsInput input) => (await _service.GetAuditLogs(input)).Items.Select(l => l.MethodName).ToArray();

            Assert.Equal(new[] { "ChangePassword" }, await Methods(new GetAuditLogsInput { HasException = true }));
            Assert.Equal(new[] { "GetTimezoneComboboxItems", "GetTimezones" }, await Methods(new GetAuditLogsInput { HasException = false }));
            // UserName matches part of a name: "adm" finds the session user's two rows, and the
            // row with no user is left out.
            Assert.Equal(new[] { "ChangePassword", "GetTimezones" }, await Methods(new GetAuditLogsInput { UserName = "adm" }));
            // ServiceName and MethodName match part of the stored full names, so "Timing" finds
            // both rows of the timing service.
            Assert.Equal(new[] { "GetTimezoneComboboxItems", "GetTimezones" }, await Methods(new GetAuditLogsInput { ServiceName = "Timing" }));
            Assert.Equal(new[] { "GetTimezoneComboboxItems" }, await Methods(new GetAuditLogsInput { MethodName = "Combobox" }));
            // The durations are 10, 500 and 50; only 50 lies between 20 and 100.
            Assert.Equal(new[] { "GetTimezoneComboboxItems" }, await Methods(new GetAuditLogsInput { MinExecutionDuration = 20, MaxExecutionDuration = 100 }));
            // The rows sit at +0h, +2h and +1 day; only +2h falls inside the +1h to +3h window.
            Assert.Equal(new[] { "ChangePassword" }, await Methods(new GetAuditLogsInput { StartDate = time.AddHours(1), EndDate = time.AddHours(3) }));
            // Newest first gives GetTimezoneComboboxItems (+1 day), ChangePassword (+2h),
            // GetTimezones (+0h); skipping one and taking one yields ChangePassword, while
            // TotalCount still counts all three rows.
            var page = await _service.GetAuditLogs(new GetAuditLogsInput { SkipCount = 1, MaxResultCount = 1 });
            Assert.Equal((3, "ChangePassword"), (page.TotalCount, page.Items.Single().MethodName));
            // the default, the header's and the two row fills' styles, and one date style per fill
            Assert.Equal(6, new XSSFWorkbook(new MemoryStream((await _service.GetAuditLogsToExcel(new GetAuditLogsInput())).FileContent)).NumCellStyles);
        }

        [Fact]
        public async Task A_created_and_changed_unit_is_listed_with_its_change_sets_and_property_changes()
        {
            var organizationUnits = Resolve<IOrganizationUnitAppService>();
            // Creating the unit and then renaming it records a Created change and an Updated
            // change, both made by the session user.
            var unit = await organizationUnits.CreateOrganizationUnit(new CreateOrganizationUnitInput { DisplayName = "Acme" });
            await organizationUnits.UpdateOrganizationUnit(new UpdateOrganizationUnitInput { Id = unit.Id, DisplayName = "Acme 2" });

            // The object types come back as name/value pairs; the Name of the pair whose Value is
            // OrganizationUnit serves as the full type name in the later filters.
            var type = _service.GetEntityHistoryObjectTypes().Single(t => t.Value == "OrganizationUnit").Name;
            var changes = await _service.GetEntityChanges(new GetEntityChangeInput { UserName = "admin", EntityTypeFullName = type });
            // Filtering on type, id and Updated narrows the history to the single rename; its
            // EntityChangeId then feeds GetEntityPropertyChanges.
            var updates = await _service.GetEntityTypeChanges(new GetEntityTypeChangeInput
            {
                EntityTypeFullName = type, EntityId = unit.Id.ToString(), EntityChangeType = EntityChangeType.Updated
            });
            var propertyChanges = await _service.GetEntityPropertyChanges(updates.Items.Single().EntityChangeId);
            var file = await _service.GetEntityChangesToExcel(new GetEntityChangeInput());

            // Changes are listed newest first, so Updated comes before Created.
            Assert.Equal(new[] { EntityChangeType.Updated, EntityChangeType.Created }, changes.Items.Select(c => c.ChangeType));
            Assert.All(changes.Items, c => Assert.Equal((unit.Id.ToString(), "admin"), (c.EntityId, c.UserName)));
            var displayName = propertyChanges.Single(p => p.PropertyName == "DisplayName");
            // Property values are stored in serialized form, hence the quotes around the names.
            Assert.Equal(("\"Acme\"", "\"Acme 2\""), (displayName.OriginalValue, displayName.NewValue));
            // The export receives an unfiltered input, so LastRowNum 2 means the header plus the
            // two changes.
            Assert.Equal(2, new XSSFWorkbook(new MemoryStream(file.FileContent)).GetSheetAt(0).LastRowNum);
        }

        [Fact]
        public async Task A_user_without_the_audit_log_permission_is_refused()
        {
            UsingDbContext(context =>
            {
                // Deleting the grant rows for the audit log permission leaves the session's admin
                // without it, so the service must throw AbpAuthorizationException.
                context.RolePermissions.RemoveRange(context.RolePermissions.Where(p => p.Name == "Pages.Administration.AuditLogs"));
                return context.SaveChanges();
            });

            await Assert.ThrowsAsync<AbpAuthorizationException>(() => _service.GetAuditLogs(new GetAuditLogsInput()));
        }

        /// <summary>
        /// Builds an unsaved AuditLog for the session's tenant; a null userId gives a row with no
        /// user, and the exception text is kept exactly as given, empty included.
        /// </summary>
        private AuditLog Log(long? userId, string serviceName, string methodName, int duration, DateTime time, string exception)
        {
            return new AuditLog
            {
                TenantId = AbpSession.TenantId,
                UserId = userId,
                ServiceName = serviceName,
                MethodName = methodName,
                ExecutionDuration = duration,
                ExecutionTime = time,
                Exception = exception
            };
        }
    }
}
