/*
 * Writes Excel (xlsx) files with NPOI. CreateExcelPackage names the file with a timestamp, lets a
 * callback fill a new workbook and passes the written bytes to Save. The callback uses AddHeader
 * for a bold header row and AddObjects for one row per item, where each cell's value and format
 * follow the runtime type of the selected value and rows alternate grey and white.
 * SetCellDataFormat gives date cells a copy of their row style with a date format, cached per
 * workbook, style and format so each copy is made once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Abp.Dependency;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using Peltafen.Compliance.Dto;

namespace Peltafen.Compliance.DataExporting.Excel.NPOI
{
    public abstract partial class NpoiExcelExporterBase : ComplianceServiceBase, ITransientDependency
    {
        /// <summary>
        /// Builds a new workbook, lets creator fill it, saves it under a timestamped name and
        /// returns the file descriptor.
        /// </summary>
        protected FileDto CreateExcelPackage(string fileName, Action<XSSFWorkbook> creator)
        {
            // A timestamp goes before the extension, e.g. "Report.xlsx" becomes "Report20240131093015123.xlsx";
            // "hh" is a 12-hour hour, so runs twelve hours apart can share a name.
            var file = new FileDto(Path.GetFileNameWithoutExtension(fileName)+DateTime.Now.ToString("yyyyMMddhhmmssfff")+Path.GetExtension(fileName), FileDto.MimeTypes.MicrosoftExcelXlsx);

            // The workbook is written only after creator returns, so an exception in the callback
            // saves nothing.
            var excelPackage = new XSSFWorkbook();
            creator(excelPackage);
			Save(excelPackage, file);

            return file;
        }

        /// <summary>
        /// Call it before AddObjects: headers go in the sheet's current last row, so once data rows
        /// exist they would land on the final data row.
        /// </summary>
        protected void AddHeader(ISheet sheet, params string[] headerTexts)
        {
            if (headerTexts == null)
            {
                return;
            }

            // One bold style is made per call and shared by every header cell.
            ICellStyle headerStyle = sheet.Workbook.CreateCellStyle();
            headerStyle.FillPattern = FillPattern.NoFill;
            headerStyle.VerticalAlignment = VerticalAlignment.Center;

            IFont headerFont = sheet.Workbook.CreateFont();
            headerFont.IsBold = true;
            headerStyle.SetFont(headerFont);
            
            for (var i = 0; i < headerTexts.Length; i++)
            {
                AddHeader(
                    sheet,
                    i,
                    headerTexts[i]
                );
                // Width is length times 500 in 1/256-character units, e.g. "Name" gives 2000; the
                // AutoSizeColumn call right after sets the width again.
                sheet.SetColumnWidth(i, headerTexts[i].Length * 500);
                // Styles the cell that AddHeader has just created in the last row.
                sheet.GetRow(sheet.LastRowNum).GetCell(i).CellStyle = headerStyle;
                sheet.AutoSizeColumn(i);
            }
        }

        /// <summary>
        /// Reads the last row, or creates it when missing, and makes a new cell at the index.
        /// </summary>
        protected void AddHeader(ISheet sheet, int columnIndex, string headerText)
        {
            (sheet.GetRow(sheet.LastRowNum) ?? sheet.CreateRow(sheet.LastRowNum)).CreateCell(columnIndex).SetCellValue(headerText);
        }

        /// <summary>
        /// Writes item i into sheet row startRowIndex + i, one column per selector in order;
        /// existing rows and cells are reused. Parity follows the item index, so with startRowIndex
        /// 1 the first item, in sheet row 1, is grey.
        /// </summary>
        protected void AddObjects<T>(ISheet sheet, int startRowIndex, IList<T> items, params Func<T, object>[] propertySelectors)
        {
            if (items == null)
            {
                return;
            }

            // Two styles per call, shared by all cells of their parity.
            ICellStyle evenRowStyle = sheet.Workbook.CreateCellStyle();
            ICellStyle oddRowStyle = sheet.Workbook.CreateCellStyle();

            // Even rows are filled grey and odd rows white.
            evenRowStyle.FillPattern = FillPattern.SolidForeground;
            evenRowStyle.FillBackgroundColor = IndexedColors.White.Index;
            evenRowStyle.FillForegroundColor = IndexedColors.Grey25Percent.Index;
            oddRowStyle.FillPattern = FillPattern.SolidForeground;
            oddRowStyle.FillBackgroundColor = IndexedColors.White.Index;
            oddRowStyle.FillForegroundColor = IndexedColors.White.Index;

            for (var i = 0; i < items.Count; i++)
            {
                var currentRow = sheet.GetRow(i + startRowIndex) ?? sheet.CreateRow(i + startRowIndex);

                if ((i % 2) == 0)
                {
                    // Even items: the switch maps the value's runtime type to a cell value and the
                    // grey style.
                    for (var j = 0; j < propertySelectors.Length; j++)
                    {
                        var cell = currentRow.GetCell(j) ?? currentRow.CreateCell(j);

                        var value = propertySelectors[j](items[i]);


                        switch (value)
						{
							// null gives an empty text cell.
							case null:
								cell.SetCellValue("");
								break;

							// A boxed nullable with a value matches its underlying type; a null
							// one falls to the null case.
							case DateTime _:
							{
                                // Dates get the row style with the "dd/mm/yyyy" format.
                                cell.SetCellValue((DateTime)value);

                                cell.CellStyle = evenRowStyle;
                                SetCellDataFormat(cell, "dd/mm/yyyy");

                                break;
							}

							case string _:
                                cell.SetCellValue((string)value);
                                cell.CellStyle = evenRowStyle;
                                break;

							case int _:
                                cell.SetCellValue((int)value);
                                cell.CellStyle = evenRowStyle;
                                break;

							case short _:
                                cell.SetCellValue((short)value);
                                cell.CellStyle = evenRowStyle;
                                break;

							case long _:
                                cell.SetCellValue((long)value);
                                cell.CellStyle = evenRowStyle;
                                break;

							case double _:
                                cell.SetCellValue((double)value);
                                cell.CellStyle = evenRowStyle;
                                break;

							// Decimals are stored as double, the only number type a cell holds.
							case decimal _:
                                cell.SetCellValue(Convert.ToDouble(value));
                                cell.CellStyle = evenRowStyle;
                                break;

							// Booleans are written as the text "Yes" or "No", not as cell
							// booleans.
							case bool _:
                                cell.SetCellValue((bool)value ? "Yes" : "No");
                                cell.CellStyle = evenRowStyle;
                                break;

							// "G" writes the enum name, or a comma-separated list of names for
							// combined flags.
							case Enum _:
                                cell.SetCellValue(((Enum)value).ToString("G"));
                                cell.CellStyle = evenRowStyle;
                                break;

							// Types with no case here, e.g. Guid or float, throw and stop the
							// whole export; a new type needs a case in both branches.
							default:
								throw new Exception("Unknown cell type!");
						}
					}
                }
                else
                {
                    // Odd items: the same mapping with the white style.
                    for (var j = 0; j < propertySelectors.Length; j++)
                    {
                        var cell = currentRow.GetCell(j) ?? currentRow.CreateCell(j);

                        var value = propertySelectors[j](items[i]);


                        switch (value)
						{
							case null:
                                cell.SetCellValue("");
                                cell.CellStyle = oddRowStyle;
                                break;

							case DateTime _:
							{
                                cell.SetCellValue((DateTime)value);

                                cell.CellStyle = oddRowStyle;
                                SetCellDataFormat(cell, "dd/mm/yyyy");
								break;
							}

							case string _:
                                cell.SetCellValue((string)value);
                                cell.CellStyle = oddRowStyle;
                                break;

							case int _:
                                cell.SetCellValue((int)value);
                                cell.CellStyle = oddRowStyle;
                                break;

							case short _:
                                cell.SetCellValue((short)value);
                                cell.CellStyle = oddRowStyle;
                                break;

							case long _:
                                cell.SetCellValue((long)value);
                                cell.CellStyle = oddRowStyle;
                                break;

							case double _:
                                cell.SetCellValue((double)value);
                                cell.CellStyle = oddRowStyle;
                                break;

							case decimal _:
                                cell.SetCellValue(Convert.ToDouble(value));
                                cell.CellStyle = oddRowStyle;
                                break;

							case bool _:
                                cell.SetCellValue((bool)value ? "Yes" : "No");
                                cell.CellStyle = oddRowStyle;
                                break;

							case Enum _:
                                cell.SetCellValue(((Enum)value).ToString("G"));
                                cell.CellStyle = oddRowStyle;
                                break;

							default:
								throw new Exception("Unknown cell type!");
						}
					}
                }

            }
        }

		/// <summary>
		/// Writes the workbook into memory and passes the bytes with the file descriptor to Save.
		/// </summary>
		protected void Save(XSSFWorkbook excelPackage, FileDto file)
        {
            using (var stream = new MemoryStream())
            {
                excelPackage.Write(stream);
                Save(file, stream.ToArray());
            }
        }

        /// <summary>
        /// The workbook is part of the key because style indexes are only unique within one
        /// workbook, so this instance can serve several workbooks.
        /// </summary>
        private readonly Dictionary<(IWorkbook, short, string), ICellStyle> _dataFormatStyles = new Dictionary<(IWorkbook, short, string), ICellStyle>();

        /// <summary>
        /// Gives the cell a copy of its current style with the format, made once per style and format, so the
        /// other cells that share that style keep theirs.
        /// </summary>
        protected void SetCellDataFormat(ICell cell, string dataFormat)
        {
            if (!_dataFormatStyles.TryGetValue((cell.Sheet.Workbook, cell.CellStyle.Index, dataFormat), out var dateStyle))
            {
                dateStyle = cell.Sheet.Workbook.CreateCellStyle();
                dateStyle.CloneStyleFrom(cell.CellStyle);
                var format = cell.Sheet.Workbook.CreateDataFormat();
                dateStyle.DataFormat = format.GetFormat(dataFormat);
                _dataFormatStyles[(cell.Sheet.Workbook, cell.CellStyle.Index, dataFormat)] = dateStyle;
            }
            cell.CellStyle = dateStyle;

            // autosize column width for all cells in the column
            cell.Sheet.AutoSizeColumn(cell.ColumnIndex);
        }
    }
}
