using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Peltafen.Compliance.DataExporting.Excel.NPOI
{
    /// <summary>
    /// TEntity = Type of entity to be imported and mapped from row data.
    /// </summary>
    public abstract class NpoiExcelImporterBase<TEntity>
    {
        /// <summary>
        /// Map each row of the excel sheet to entity, and create a list of these entities.
        /// </summary>
        /// <param name="fileBytes">File bytes to be read.</param>
        /// <param name="processExcelRow">Function to process the excel row.</param>
        protected List<TEntity> ProcessExcelFile(byte[] fileBytes, Func<ISheet, int, TEntity> processExcelRow)
        {
            // Reads the first sheet and skips row 0, which is taken as a header.
            var entities = new List<TEntity>();

            using (var stream = new MemoryStream(fileBytes))
            {
                XSSFWorkbook workbook = new XSSFWorkbook(stream);

                var sheet = workbook.GetSheetAt(0);
                for (int row = 1; row <= sheet.LastRowNum; row++)
                {
                    // Empty rows are skipped, and rows the callback maps to null are left out.
                    if (sheet.GetRow(row) != null)
                    {
                        var entity = processExcelRow(sheet, row);
                        if (entity != null)
                        {
                            entities.Add(entity);
                        }
                    }
                }
            }

            return entities;
        }

        /// <summary>
        /// As ProcessExcelFile but for a zero-based sheet index; row 0 is also skipped as a header.
        /// </summary>
        protected List<TEntity> ProcessExcelFileAtSheet(byte[] fileBytes, int sheetnumber, Func<ISheet, int, TEntity> processExcelRow)
        {
            var entities = new List<TEntity>();

            using (var stream = new MemoryStream(fileBytes))
            {
                XSSFWorkbook workbook = new XSSFWorkbook(stream);

                var sheet = workbook.GetSheetAt(sheetnumber);
                for (int row = 1; row <= sheet.LastRowNum; row++)
                {
                    if (sheet.GetRow(row) != null)
                    {
                        var entity = processExcelRow(sheet, row);
                        if (entity != null)
                        {
                            entities.Add(entity);
                        }
                    }
                }
            }

            return entities;
        }
    }
}
