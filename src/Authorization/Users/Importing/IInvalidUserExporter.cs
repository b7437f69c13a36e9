/*
 * Contract that turns a list of imported user rows into a single FileDto.
 */
using System.Collections.Generic;
using Peltafen.Compliance.Authorization.Users.Importing.Dto;
using Peltafen.Compliance.Dto;

namespace Peltafen.Compliance.Authorization.Users.Importing
{
    public interface IInvalidUserExporter
    {
        FileDto ExportToFile(List<ImportUserDto> userListDtos);
    }
}
