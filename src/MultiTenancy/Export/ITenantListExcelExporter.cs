/*
 * Contract that converts a list of tenant rows into one FileDto.
 */
using System.Collections.Generic;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.MultiTenancy.Dto;

namespace Peltafen.Compliance.MultiTenancy.Export
{
    public interface ITenantListExcelExporter
    {
        FileDto ExportToFile(List<TenantListDto> tenantListDto);
    }
}
