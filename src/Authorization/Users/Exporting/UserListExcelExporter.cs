/*
 * Builds two Excel files for users. The first is a filled-in import template with two sample rows
 * and instruction lines. The second exports an existing user list. Both create one sheet, write a
 * localized header row, and then write one row per object starting at row index 2. In each, the
 * header labels and the selector lambdas are matched by position, so the two must stay in the same
 * order.
 */
using System.Collections.Generic;
using Peltafen.Compliance.DataExporting.Excel.NPOI;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.Authorization.Users.Dto;
using System.Linq;
using Abp.Extensions;
using Abp.Authorization.Users;

namespace Peltafen.Compliance.Authorization.Users.Exporting
{
    /// <summary>
    /// Holds one row of the import template. Its properties match the template columns, and roles
    /// are one comma-separated string.
    /// </summary>
    internal class ExampleClass
    {
        public string UserName { get; set; }
        public string Name { get; set; }
        public string Surname { get; set; }
        public string EmailAddress { get; set; }
        public string PhoneNumber { get; set; }
        public string Password { get; set; }
        public string AssignedRoleNames { get; set; }
    }
    public class UserListExcelExporter : NpoiExcelExporterBase, IUserListExcelExporter
    {
        #region maintenance zone
        /// <summary>
        /// The template lists UserName first, and its column order differs from ExportToFile. Its
        /// columns are the fields an import row reads, including a plain-text Password.
        /// </summary>
        public FileDto ExportExample()
        {
            var ListaExample = new List<ExampleClass>
            {
                new ExampleClass
                {
                   UserName = "user_pepper",
                   Name = "Carla Ruiz",
                   Surname = "The First",
                   EmailAddress = "admin@mail.example",
                   PhoneNumber = "5550101234",
                   Password = "Qwerty123!",
                   AssignedRoleNames = "Administrator,Basic User"
                },
                new ExampleClass
                {
                   UserName = "user_sweet",
                   Name = "Diego Vera",
                   Surname = "The Second",
                   EmailAddress = "assistant@mail.example",
                   PhoneNumber = "5550101234",
                   Password = "Qwerty123!",
                   AssignedRoleNames = "Administrator,Basic User"
                }
            };

            return CreateExcelPackageExample(
                    "UsersExampleList.xlsx",
                    excelPackage =>
                    {
                        var sheetUserType = excelPackage.CreateSheet(L("Users"));
                        AddHeader(
                            sheetUserType,
                            L("UserName"),
                            L("Name"),
                            L("Surname"),
                            L("EmailAddress"),
                            L("PhoneNumber"),
                            L("Password"),
                            L("AssignedRoles")
                        );

                        // Each lambda fills the column at the same position in the header above.
                        // The first lambda fills UserName, and the last fills AssignedRoles.
                        AddObjects(sheetUserType, 2, ListaExample,
                            _ => _.UserName,
                            _ => _.Name,
                            _ => _.Surname,
                            _ => _.EmailAddress,
                            _ => _.PhoneNumber,
                            _ => _.Password,
                            _ => string.Join(",", _.AssignedRoleNames)
                        );
                        // Six localized instruction lines are added to the sheet at position 4,
                        // after the two sample rows.
                        AddInstructions(sheetUserType, 4, L("UsrImpInstru1"), L("UsrImpInstru2"), L("UsrImpInstru3"), L("UsrImpInstru4"), L("UsrImpInstru5"), L("UsrImpInstru6"));
                    });
        }
        #endregion maintenance zone
        /// <summary>
        /// Exports real users in the order Name, Surname, UserName, email, phone, active flag and
        /// roles. There is no password column.
        /// </summary>
        public FileDto ExportToFile(List<UserListDto> userListDtos)
        {
            return CreateExcelPackage(
                    "UsersExportList.xlsx",
                    excelPackage =>
                    {
                        var sheetUserType = excelPackage.CreateSheet(L("Users"));
                        AddHeader(
                            sheetUserType,
                            L("Name"),
                            L("Surname"),
                            L("UserName"),
                            L("EmailAddress"),
                            L("PhoneNumber"), 
                            L("IsActive"),
                            L("AssignedRoles")
                        );
                        
                        AddObjects(sheetUserType, 2, userListDtos,
                            _ => _.Name,
                            _ => _.Surname,
                            _ => _.UserName,
                            _ => _.EmailAddress,
                            _ => _.PhoneNumber, 
                            _ => _.IsActive,
                            _ => string.Join(",", _.Roles.Select(r => r.RoleName))
                        );
                    });
        }
    }
}
