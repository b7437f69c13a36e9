/*
 * Builds the GridConfigList.xlsx download: one localized sheet with a header row and one row per
 * grid configuration.
 */
using System.Collections.Generic;
using Peltafen.Compliance.DataExporting.Excel.NPOI;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.Grids.Dto;

namespace Peltafen.Compliance.Grids.Exporting
{
	public class GridConfigListExcelExporter : NpoiExcelExporterBase, IGridConfigListExcelExporter
	{

		public FileDto ExportToFile(List<GridConfigListDto> gridConfigListDtos)
		{
			var file = CreateExcelPackage(
				"GridConfigList.xlsx",
				excelPackage =>
				{

					var sheet = excelPackage.CreateSheet(L("GridConfig"));

					// Header labels and the AddObjects selectors below are matched by position, so
					// a new column must be added to both at the same place.
					AddHeader(
						sheet,
						L("Name"),
                        L("ShareWithTenant"),
                        L("Description"),
                        L("Editable"),
                        L("MenuItem")
                        );

                    AddObjects(
						sheet, gridConfigListDtos,
                        _ => _.Name,
                        _ => _.ShareWithTenant,
                        _ => _.Description,
                        _ => _.Editable,
                        _ => _.MenuItem
                    );
				}

			);

			return file;

		}
	}
}
