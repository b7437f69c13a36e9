/*
 * Reads import user rows from raw file bytes; ITransientDependency makes ABP register
 * implementations as transient.
 */
using System.Collections.Generic;
using Abp.Dependency;
using Peltafen.Compliance.Authorization.Users.Importing.Dto;

namespace Peltafen.Compliance.Authorization.Users.Importing
{
    public interface IUserListExcelDataReader : ITransientDependency
    {
        List<ImportUserDto> GetUsersFromExcel(byte[] fileBytes);
    }
}
