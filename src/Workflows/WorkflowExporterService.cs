/*
 * Renders a workflow file as a PDF in memory with iText and returns its bytes. The first page
 * opens with a borderless two-column table holding the file's code, definition name, creator and
 * priority. Under it a bordered four-column table has one row per job with its task text,
 * reception and completion times, and assignee name. WorkflowExporterPdfEventHandler stamps the
 * page footer, and ExportToPdf calls itself once so that footer can carry the real page total.
 */
using System;
using System.Collections.Generic;
using Abp.Domain.Services;
using System.IO;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Peltafen.Compliance.Processes;
using iText.IO.Font.Constants;
using iText.Layout.Element;
using iText.Layout.Properties;
using iText.Kernel.Colors;
using iText.Kernel.Font;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Canvas;
using iText.Kernel.Events;
using System.Linq;
using iText.Layout.Borders;

namespace Peltafen.Compliance.Workflows
{
    internal class WorkflowExporterService
    {
        /// <summary>
        /// A numberOfPages of 0 asks for the counting run; any other value is taken as the total
        /// and printed in every footer, with no second run. For example, a call with 0 on a 3-page
        /// result renders once to count 3, then renders again with 3 and returns that second byte
        /// array.
        /// </summary>
        public byte[] ExportToPdf(WorkflowFileDto dto, int numberOfPages = 0)
        {
            byte[] subFile;
            int pages;
            using (var stream = new MemoryStream())
            {
                var writer = new PdfWriter(stream);
                var documentPdf = new PdfDocument(writer);
                // The handler runs at END_PAGE, so every page gets its "PÁGINA n de m" footer as
                // that page is finished; m is numberOfPages.
                documentPdf.AddEventHandler(PdfDocumentEvent.END_PAGE, new WorkflowExporterPdfEventHandler { NumberOfPages = numberOfPages });
                var document = new iText.Layout.Document(documentPdf);
                var headerTable = new iText.Layout.Element.Table(2, false);
                headerTable.SetWidth(iText.Layout.Properties.UnitValue.CreatePercentValue(100));
                var headerFontNormal = PdfFontFactory.CreateFont(StandardFonts.TIMES_ROMAN);
                var headerFontBold = PdfFontFactory.CreateFont(StandardFonts.TIMES_BOLD);
                var fileCell = new Cell();
                fileCell.Add(new Paragraph("Identificação do Expediente: ").SetFont(headerFontBold).SetFontSize(10));
                fileCell.Add(new Paragraph(dto.File.WorkflowCode).SetFont(headerFontNormal).SetFontSize(10).SetMarginBottom(20));
                fileCell.Add(new Paragraph("Tipo de Expediente: ").SetFont(headerFontBold).SetFontSize(10));
                fileCell.Add(new Paragraph(dto.File.WorkflowDefinition.Name).SetFont(headerFontNormal).SetFontSize(10));
                fileCell.SetBorder(Border.NO_BORDER);

                var clientCell = new Cell();
                clientCell.Add(new Paragraph("Procedência: ").SetFont(headerFontBold).SetFontSize(10));
                clientCell.Add(new Paragraph(dto.File.Creator.Name).SetFont(headerFontNormal).SetFontSize(10).SetMarginBottom(20));
                clientCell.Add(new Paragraph("Tipo de Prioridade: ").SetFont(headerFontBold).SetFontSize(10));
                // Priority is printed by its PriorityType member name through Enum.GetName.
                clientCell.Add(new Paragraph(System.Enum.GetName(typeof(PriorityType), dto.File.Priority)).SetFont(headerFontNormal).SetFontSize(10));
                clientCell.SetBorder(Border.NO_BORDER);

                headerTable.AddCell(fileCell);
                headerTable.AddCell(clientCell);
                headerTable.SetBorder(Border.NO_BORDER);
                document.Add(headerTable);

                // Four columns, one per job field; the true argument turns on iText's large-table
                // mode.
                var jobContentTable = new iText.Layout.Element.Table(4, true);
                jobContentTable.SetWidth(iText.Layout.Properties.UnitValue.CreatePercentValue(100));
                jobContentTable.SetBorder(Border.NO_BORDER);
                // This SolidBorder call replaces the NO_BORDER set just before, so the table
                // outline is a 0.5-point black line while each cell draws its own 0.3-point
                // border.
                jobContentTable.SetBorder(new SolidBorder(ColorConstants.BLACK, 0.5f));
                var jobContentFontNormal = PdfFontFactory.CreateFont(StandardFonts.TIMES_ROMAN);

                // Maps each job whose exact type is JobBundle or JobBundleRestriction to extra
                // text: the task line, plus a line with the acknowledging distributing procedure's
                // file number and short date when there is one. GetType is compared exactly, so
                // subclasses of those types are not matched. For example, a bundle with UsesCode
                // 12 acknowledged by file 300 maps to its task line followed by a line ending in
                // N° 300 and that procedure's date.
                var accordingRecipientPhrase = dto.Jobs.Where(j => j.GetType() == typeof(JobBundle) || j.GetType() == typeof(JobBundleRestriction))
                    .ToDictionary(s => s, s => s.DistributingProcedureAcknowledging != null
                    ? $"Tarefa {s.UsesCode} - {s.UsesDescription}\nPASSADO PARA RECIPIENTE CONF DESPACHO DO PROCED DE REC/EXP N° {s.DistributingProcedureAcknowledging.FileNumber} EM {s.DistributingProcedureAcknowledging.Created.Date.ToShortDateString()}"
                    : $"Tarefa {s.UsesCode} - {s.UsesDescription}\n");

                // Header cells repeat at the top of every page the table spans; all four share the
                // gray fill, 30-point height and 0.3-point border.
                jobContentTable.AddHeaderCell(new Cell().Add(new Paragraph("Tarefas/Usos").SetFont(jobContentFontNormal).SetFontSize(10))
                    .SetTextAlignment(TextAlignment.CENTER)
                    .SetBackgroundColor(ColorConstants.LIGHT_GRAY)
                    .SetHeight(30)
                    .SetBorder(new SolidBorder(ColorConstants.BLACK, 0.3f)));
                jobContentTable.AddHeaderCell(new Cell()
                    .SetHeight(30).Add(new Paragraph("Entrada").SetFont(jobContentFontNormal).SetFontSize(10))
                    .SetBorder(new SolidBorder(ColorConstants.BLACK, 0.3f))
                    .SetTextAlignment(TextAlignment.CENTER)
                    .SetBackgroundColor(ColorConstants.LIGHT_GRAY));
                jobContentTable.AddHeaderCell(new Cell().Add(new Paragraph("Saída").SetFont(jobContentFontNormal).SetFontSize(10))
                    .SetTextAlignment(TextAlignment.CENTER)
                    .SetHeight(30)
                    .SetBorder(new SolidBorder(ColorConstants.BLACK, 0.3f))
                    .SetBackgroundColor(ColorConstants.LIGHT_GRAY));
                jobContentTable.AddHeaderCell(new Cell().Add(new Paragraph("Assinatura").SetFont(jobContentFontNormal).SetFontSize(10))
                    .SetTextAlignment(TextAlignment.CENTER)
                    .SetBorder(new SolidBorder(ColorConstants.BLACK, 0.3f))
                    .SetHeight(30)
                    .SetBackgroundColor(ColorConstants.LIGHT_GRAY));

                // Each job adds exactly four cells, which fill one row in column order.
                foreach (var j in dto.Jobs)
                {
                    // Bundle jobs print their task line and then their dictionary text, which
                    // starts with that same task line. Other jobs print only UsesDescription,
                    // because GetValueOrDefault finds no entry and yields null, which interpolates
                    // as nothing. Leading and trailing newlines pad the text inside the 50-point
                    // cell.
                    jobContentTable.AddCell(new Cell().Add(
                        new Paragraph($"\n\n{(j.GetType() == typeof(JobBundle) || j.GetType() == typeof(JobBundleRestriction) ? $"Tarefa {j.UsesCode} - {j.UsesDescription}" : j.UsesDescription)}\n{accordingRecipientPhrase.GetValueOrDefault(j)}\n")
                        .SetRelativePosition(0, -5, 0, 0)
                        .SetFontSize(10)
                        .SetTextAlignment(TextAlignment.LEFT)
                        .SetFont(jobContentFontNormal))
                        .SetTextAlignment(TextAlignment.LEFT)
                        .SetBorder(new SolidBorder(ColorConstants.BLACK, 0.3f))
                        .SetVerticalAlignment(VerticalAlignment.MIDDLE)
                        .SetHeight(50));
                    // Times print as dd/MM/yyyy HH:mm; a job without ReceptionDate, or in the next
                    // cell without CompletedAt, gets an empty cell.
                    jobContentTable.AddCell(new Cell()
                        .Add((new Paragraph(j.ReceptionDate.HasValue ? j.ReceptionDate.Value.ToString("dd/MM/yyyy HH:mm") : string.Empty).SetFontSize(10).SetFont(jobContentFontNormal)))
                        .SetTextAlignment(TextAlignment.CENTER)
                        .SetBorder(new SolidBorder(ColorConstants.BLACK, 0.3f))
                        .SetVerticalAlignment(VerticalAlignment.MIDDLE));
                    jobContentTable.AddCell(new Cell().Add((new Paragraph(j.CompletedAt.HasValue ? j.CompletedAt.Value.ToString("dd/MM/yyyy HH:mm") : string.Empty).SetFontSize(10).SetFont(jobContentFontNormal)))
                        .SetTextAlignment(TextAlignment.CENTER)
                        .SetBorder(new SolidBorder(ColorConstants.BLACK, 0.3f))
                        .SetVerticalAlignment(VerticalAlignment.MIDDLE));
                    // A job with no Assignee gets an empty last cell.
                    jobContentTable.AddCell(new Cell().Add((new Paragraph(j.Assignee != null ? j.Assignee.Name : string.Empty).SetFontSize(10).SetFont(jobContentFontNormal)))
                        .SetTextAlignment(TextAlignment.CENTER)
                        .SetBorder(new SolidBorder(ColorConstants.BLACK, 0.3f))
                        .SetVerticalAlignment(VerticalAlignment.MIDDLE));
                }

                document.Add(jobContentTable);
                // The page count is taken after the table has been added and before Close; this is
                // the number the second run receives.
                pages = documentPdf.GetNumberOfPages();

                // Closing the layout document also closes the PDF document and writer, which
                // finishes the file in the MemoryStream; ToArray still works on the closed stream.
                document.Close();
                writer.Close();

                subFile = stream.ToArray();

                writer.Dispose();
                documentPdf.Dispose();
                document.Dispose();
            }
            // The pages are all known only once the table is laid out: a first pass counts them, a
            // second draws the footers with that count.
            return numberOfPages == 0 ? ExportToPdf(dto, pages) : subFile;
        }

        /// <summary>
        /// Draws the footer on each finished page, made of the page's own number and the
        /// NumberOfPages total given when the handler was registered.
        /// </summary>
        private class WorkflowExporterPdfEventHandler : IEventHandler
        {
            public int NumberOfPages { get; set; }

            /// <summary>
            /// A new Times Roman font object is created on each call. On page 2 of a 4-page file
            /// the text reads PÁGINA 2 de 4.
            /// </summary>
            public void HandleEvent(Event currentEvent)
            {
                PdfDocumentEvent docEvent = (PdfDocumentEvent)currentEvent;
                // NewContentStreamAfter adds a content stream after the page's existing ones, so
                // the footer is drawn over any page content at that spot.
                PdfCanvas canvas = new PdfCanvas(docEvent.GetPage().NewContentStreamAfter(),
                    docEvent.GetPage().GetResources(), docEvent.GetDocument());
                // The footer position is fixed at (300, 30) points from the bottom-left corner.
                canvas.BeginText()
                    .SetFontAndSize(PdfFontFactory.CreateFont(StandardFonts.TIMES_ROMAN), 11)
                    .MoveText(300, 30)
                    .ShowText($"PÁGINA {docEvent.GetDocument().GetPageNumber(docEvent.GetPage())}" + " de " + NumberOfPages)
                    .EndText().Release();
            }
        }
    }
}
