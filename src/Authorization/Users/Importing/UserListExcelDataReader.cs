/*
 * Turns uploaded Excel bytes into import rows by handing each sheet row to ProcessExcelRow through
 * the shared importer base class.
 */
using System.Collections.Generic;
using Peltafen.Compliance.DataExporting.Excel.NPOI;
using Peltafen.Compliance.Authorization.Users.Importing.Dto;
using Peltafen.Compliance.Dto;
using Abp.Dependency;
using Abp.Reflection.Extensions;

namespace Peltafen.Compliance.Authorization.Users.Importing
{
    public partial class UserListExcelDataReader : NpoiExcelImporterBase<ImportUserDto>, IUserListExcelDataReader, ITransientDependency
    {
        public List<ImportUserDto> GetUsersFromExcel(byte[] fileBytes)
        {
            return ProcessExcelFile(fileBytes, ProcessExcelRow);
        }
    }
}
