using System;
using System.Collections.Generic;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.Storage;

namespace Peltafen.Compliance.DataExporting.Excel.NPOI
{
    public abstract partial class NpoiExcelExporterBase
    {
        public ITempFileCacheManager TempFileCacheManager { get; set; }

        /// <summary>
        /// As CreateExcelPackage, but the file keeps the given name.
        /// </summary>
        protected FileDto CreateExcelPackageExample(string fileName, Action<XSSFWorkbook> creator)
        {
            var file = new FileDto(fileName, FileDto.MimeTypes.MicrosoftExcelXlsx);
            var excelPackage = new XSSFWorkbook();
            creator(excelPackage);
            Save(excelPackage, file);
            return file;
        }

        /// <summary>
        /// As AddObjects from a start row, from the row after the header.
        /// </summary>
        protected void AddObjects<T>(ISheet sheet, IList<T> items, params Func<T, object>[] propertySelectors)
        {
            AddObjects(sheet, 1, items, propertySelectors);
        }

        /// <summary>
        /// Writes one text a row in the first column, from startRowIndex.
        /// </summary>
        protected void AddInstructions(ISheet sheet, int startRowIndex, params string[] instructions)
        {
            for (var i = 0; i < instructions.Length; i++)
            {
                (sheet.GetRow(startRowIndex + i) ?? sheet.CreateRow(startRowIndex + i)).CreateCell(0).SetCellValue(instructions[i]);
            }
        }

        /// <summary>
        /// Keeps the content on the file and in the temp file cache under its token, where the host's download fetches it.
        /// </summary>
        protected void Save(FileDto file, byte[] content)
        {
            file.FileContent = content;
            TempFileCacheManager.SetFile(file.FileToken, content);
        }
    }
}
