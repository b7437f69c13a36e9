/*
 * Contract that writes a list of grid configuration rows into one FileDto.
 */
using System.Collections.Generic;
using Peltafen.Compliance.Grids.Dto;
using Peltafen.Compliance.Dto;

namespace Peltafen.Compliance.Grids.Exporting
{
    public interface IGridConfigListExcelExporter
    {
        FileDto ExportToFile(List<GridConfigListDto> gridConfigListDtos);
    }
}
