/*
 * Tests the background job that imports users from an uploaded workbook. ImportAsync writes rows
 * under a fixed header, stores the workbook as a binary object of the session's tenant, and runs
 * the job with that object's id. It then follows the job's notification to a temporary file that
 * holds the rejected rows and returns that file's first sheet. The tests check the created users
 * and roles in the database, and the cells of the rejected rows.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Abp.Runtime.Session;
using Microsoft.EntityFrameworkCore;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Peltafen.Compliance.Authorization.Users.Importing;
using Peltafen.Compliance.Storage;
using Xunit;

namespace Peltafen.Compliance.Tests.Authorization
{
    public class ImportUsersToExcelJobTests : ComplianceTestBase
    {
        [Fact]
        public async Task The_job_creates_the_valid_rows_with_their_roles_and_hands_the_invalid_ones_back_as_a_file()
        {
            // The first row reuses the existing admin user name, the second names one known role
            // and one unknown role, and the third has an empty email address.
            var invalidSheet = await ImportAsync(
                new[] { "admin", "Taken", "Name", "taken@mail.example", "555", "Qwerty123!", "Admin" },
                new[] { "jdoe", "John", "Doe", "jdoe@mail.example", "555", "Qwerty123!", "Admin, Unknown" },
                new[] { "nomail", "No", "Mail", "", "555", "Qwerty123!", "" });

            var imported = UsingDbContext(context => context.Users.Single(u => u.UserName == "jdoe"));
            var roles = UsingDbContext(context => context.UserRoles.Where(ur => ur.UserId == imported.Id).Join(context.Roles, ur => ur.RoleId, r => r.Id, (ur, r) => r.Name).ToList());
            Assert.Equal((AbpSession.TenantId, "John"), (imported.TenantId, imported.Name));
            // Only the known role is assigned; the unknown name in the role list does not cause
            // the row to be rejected.
            Assert.Equal(new[] { "Admin" }, roles);
            // The row with no email address is rejected before it reaches the database.
            Assert.False(UsingDbContext(context => context.Users.Any(u => u.UserName == "nomail")));
            // Rejected rows start at row 2 of the returned sheet; column 2 holds the user name and
            // column 7 the error text, whose first word names the duplicate user name.
            Assert.Equal(("admin", "DuplicateUserName"), (invalidSheet.GetRow(2).GetCell(2).StringCellValue, invalidSheet.GetRow(2).GetCell(7).StringCellValue.Split(' ')[0]));
            Assert.Equal("nomail", invalidSheet.GetRow(3).GetCell(2).StringCellValue);
        }

        [Fact]
        public async Task A_row_the_database_refuses_is_handed_back_and_the_next_rows_are_imported()
        {
            // The product's database keeps a user's name to 64 characters.
            UsingDbContext(context => context.Database.ExecuteSqlRaw("ALTER TABLE \"Users\" ADD CHECK (length(\"Name\") <= 64)"));

            // The first row passes the import's own checks but breaks the check constraint on
            // insert; the second row must still be saved, so one failed insert does not stop the
            // rows after it.
            var invalidSheet = await ImportAsync(
                new[] { "long", new string('x', 65), "Name", "long@mail.example", "555", "Qwerty123!", "" },
                new[] { "jdoe", "John", "Doe", "jdoe@mail.example", "555", "Qwerty123!", "" });

            Assert.True(UsingDbContext(context => context.Users.Any(u => u.UserName == "jdoe")));
            Assert.Equal("long", invalidSheet.GetRow(2).GetCell(2).StringCellValue);
        }

        private async Task<ISheet> ImportAsync(params string[][] rows)
        {
            var workbook = new XSSFWorkbook();
            var sheet = workbook.CreateSheet("Users");
            // The header row is prepended, so the given rows become sheet rows 1 onward.
            rows = rows.Prepend(new[] { "UserName", "Name", "Surname", "EmailAddress", "PhoneNumber", "Password", "AssignedRoles" }).ToArray();
            for (var r = 0; r < rows.Length; r++)
            {
                var row = sheet.CreateRow(r);
                for (var c = 0; c < rows[r].Length; c++)
                {
                    row.CreateCell(c).SetCellValue(rows[r][c]);
                }
            }

            using var stream = new MemoryStream();
            workbook.Write(stream);
            // The file is stored under the session's tenant, and the job receives that same
            // TenantId together with the object's id.
            var file = new BinaryObject(AbpSession.TenantId, stream.ToArray());
            UsingDbContext(context => context.BinaryObjects.Add(file).Context.SaveChanges());

            await Resolve<ImportUsersToExcelJob>().ExecuteAsync(new ImportUsersFromExcelJobArgs { TenantId = AbpSession.TenantId, BinaryObjectId = file.Id, User = AbpSession.ToUserIdentifier() });

            // Single() expects exactly one invalid-users notification per test; its Data JSON
            // carries the temp file token under Properties.
            var notification = UsingDbContext(context => context.TenantNotifications.Single(n => n.NotificationName == "App.DownloadInvalidImportUsers"));
            var token = Newtonsoft.Json.Linq.JObject.Parse(notification.Data)["Properties"]["fileToken"].ToString();
            // The token is resolved through the temp file cache to the bytes of the rejected-rows
            // workbook.
            return new XSSFWorkbook(new MemoryStream(Resolve<ITempFileCacheManager>().GetFile(token))).GetSheetAt(0);
        }
    }
}
