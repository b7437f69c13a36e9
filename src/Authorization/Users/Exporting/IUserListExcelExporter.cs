/*
 * Contract returning FileDto results: one from a list of user rows, and one, ExportExample, from
 * no input.
 */
using System.Collections.Generic;
using Peltafen.Compliance.Authorization.Users.Dto;
using Peltafen.Compliance.Dto;

namespace Peltafen.Compliance.Authorization.Users.Exporting
{
    public interface IUserListExcelExporter
    {
        FileDto ExportToFile(List<UserListDto> userListDtos);
        FileDto ExportExample();
    }
}
