/*
 * Exports either audit log rows or entity change rows into a FileDto; the overloads differ only in
 * list type.
 */
using System.Collections.Generic;
using Peltafen.Compliance.Auditing.Dto;
using Peltafen.Compliance.Dto;

namespace Peltafen.Compliance.Auditing.Exporting
{
    public interface IAuditLogListExcelExporter
    {
        FileDto ExportToFile(List<AuditLogListDto> auditLogListDtos);

        FileDto ExportToFile(List<EntityChangeListDto> entityChangeListDtos);
    }
}
