/*
 * Builds the Excel file that lists import rows that failed. It uses the same fields as the import
 * template, plus a final Exception column that holds each row's rejection reason. The header
 * labels and the value selectors are matched by position, so they must stay in the same order.
 */
using System.Collections.Generic;
using Abp.Dependency;
using Abp.Reflection.Extensions;
using Peltafen.Compliance.DataExporting.Excel.NPOI;
using Peltafen.Compliance.Authorization.Users.Importing.Dto;
using Peltafen.Compliance.Dto;

namespace Peltafen.Compliance.Authorization.Users.Importing
{
    public class InvalidUserExporter : NpoiExcelExporterBase, IInvalidUserExporter, ITransientDependency
    {
        public FileDto ExportToFile(List<ImportUserDto> userListDtos)
        {
            return CreateExcelPackage(
                                    "InvalidUserImportList.xlsx",
                                    excelPackage =>
                                    {
                                        // The sheet name is a fixed literal. Only the header
                                        // labels are localized.
                                        var sheet = excelPackage.CreateSheet("InvalidUserImportList");
                                        AddHeader(
                                            sheet,
                                            L("Name"),
                                            L("Surname"),
                                            L("UserName"),
                                            L("EmailAddress"),
                                            L("PhoneNumber"),
                                            L("Password"),
                                            L("AssignedRoles"),
                                            L("Exception")
                                        );

                                        // Data rows start at row index 2, below the header, with
                                        // one row per rejected user, in the order given.
                                        AddObjects(sheet, 2, userListDtos,
                                            _ => _.Name,
                                            _ => _.Surname,
                                            _ => _.UserName,
                                            _ => _.EmailAddress,
                                            _ => _.PhoneNumber,
                                            _ => _.Password,
                                            _ => _.AssignedRoleNames != null ? string.Join(",", _.AssignedRoleNames) : null,
                                            _ => _.Exception
                                        );
                                    });
        }
    }
}
