using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Abp.Runtime.Session;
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
            var workbook = new XSSFWorkbook();
            var sheet = workbook.CreateSheet("Users");
            string[][] rows =
            {
                new[] { "UserName", "Name", "Surname", "EmailAddress", "PhoneNumber", "Password", "AssignedRoles" },
                new[] { "jdoe", "John", "Doe", "jdoe@mail.example", "555", "Qwerty123!", "Admin, Unknown" },
                new[] { "nomail", "No", "Mail", "", "555", "Qwerty123!", "" }
            };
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
            var file = new BinaryObject(AbpSession.TenantId, stream.ToArray());
            UsingDbContext(context => context.BinaryObjects.Add(file).Context.SaveChanges());

            await Resolve<ImportUsersToExcelJob>().ExecuteAsync(new ImportUsersFromExcelJobArgs { TenantId = AbpSession.TenantId, BinaryObjectId = file.Id, User = AbpSession.ToUserIdentifier() });

            var imported = UsingDbContext(context => context.Users.Single(u => u.UserName == "jdoe"));
            var roles = UsingDbContext(context => context.UserRoles.Where(ur => ur.UserId == imported.Id).Join(context.Roles, ur => ur.RoleId, r => r.Id, (ur, r) => r.Name).ToList());
            Assert.Equal((AbpSession.TenantId, "John"), (imported.TenantId, imported.Name));
            Assert.Equal(new[] { "Admin" }, roles);
            Assert.False(UsingDbContext(context => context.Users.Any(u => u.UserName == "nomail")));

            var notification = UsingDbContext(context => context.TenantNotifications.Single(n => n.NotificationName == "App.DownloadInvalidImportUsers"));
            var token = Newtonsoft.Json.Linq.JObject.Parse(notification.Data)["Properties"]["fileToken"].ToString();
            var invalidSheet = new XSSFWorkbook(new MemoryStream(Resolve<ITempFileCacheManager>().GetFile(token))).GetSheetAt(0);
            Assert.Equal("nomail", invalidSheet.GetRow(2).GetCell(2).StringCellValue);
        }
    }
}
