/*
 * Builds the PDF report of an alert into a byte array with iText. BuildReport adds a default
 * employer when the model has none, resolves the report record, and writes a fixed-position
 * confidentiality note and logo. It then writes the generation time in the given time zone, a
 * signature line derived from the report's recurring job id, the data matrix and, on a new page,
 * any attachments. The Create helpers give headings, paragraphs and table cells a shared look, and
 * the L helpers read localized strings from three sources.
 */
using Abp.Domain.Services;
using iText.IO.Font.Constants;
using iText.IO.Image;
using iText.Kernel.Colors;
using iText.Kernel.Font;
using iText.Kernel.Geom;
using iText.Kernel.Pdf;
using iText.Layout;
using iText.Layout.Borders;
using iText.Layout.Element;
using iText.Layout.Properties;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Globalization;
using System.IO;
using Peltafen.Compliance.Alerts.Operational;
using Peltafen.Compliance.Authorization.Roles;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.Helpers;
using Peltafen.Compliance.Localization.SourceFiles;
using Peltafen.Compliance.People;
using Peltafen.Compliance.People.Customers;
using Peltafen.Compliance.People.Structures;
using Peltafen.Compliance.Workflows;

namespace Peltafen.Compliance.Alerts
{
    public partial class AlertReportBuilderService : DomainService, IDisposable
    {
        #region Public Properties
        public NumberFormatInfo DecimalNumberFormatInfo { get; }
        public NumberFormatInfo IntegerNumberFormatInfo { get; }

        /// <summary>
        /// Each access returns a new color instance.
        /// </summary>
        public DeviceRgb LightBlue => new DeviceRgb(232, 240, 249);
        public DeviceRgb LightGray => new DeviceRgb(250, 250, 250);
        public PdfFont Helvetica { get; }

        public string TimeZoneId { get; }
        #endregion

        #region Dispose
        public void Dispose()
        {
            Dispose(disposing: false);
        }
        #endregion

        #region Build report
        public byte[] BuildReport(int tenantId, string logoPath, string timeZoneId, AlertReportModel model)
        {
            // In theory a PhysicalPerson can have many employers
            if (model.CorporateStructure.Count == 0)
            {
                // Mutates the passed model: a customer with no corporate structure is listed as
                // its own employer, so the matrix has at least one entry.
                model.CorporateStructure.Add(new CorporateStructureDto
                {
                    EmpresaPersonaId = model.Customer.Id,
                    RazonSocial = model.Customer.RazonSocial
                });
            }

            var reportPet = ResolveReport(model);

            var stream = new MemoryStream();

            PdfWriter writer = new PdfWriter(stream);

            PdfDocument pdfDoc = new PdfDocument(writer);

            // Immediate flush is off, so content stays in the layout until Close; the 30-point
            // margins apply to every page.
            Document document = new Document(pdfDoc, PageSize.LETTER, false);
            document.SetMargins(30, 30, 30, 30);

            // The note sits at a fixed spot on the first page. On LETTER, which is 612 points
            // wide, x = 612 - 30 - 318 = 264, with y = 670 and width 328.
            Paragraph headnote = new Paragraph("")
               .SetFixedPosition(pdfDoc.GetDefaultPageSize().GetWidth() - document.GetRightMargin() - 318, 670, 328)
               .SetFontSize(9);
            headnote.Add(new GradientText("Confidencial"));
            document.Add(headnote);

            // LOGO
            ImageData imageData = ImageDataFactory.Create(logoPath);
            iText.Layout.Element.Image image = new iText.Layout.Element.Image(imageData).SetWidth(200);
            // The x coordinate uses the right margin value (30) and y is the top margin plus 610,
            // which is 640; both are measured from the bottom-left corner of the page.
            image.SetFixedPosition(document.GetRightMargin() + 0, document.GetTopMargin() + 610);
            document.Add(image);
            // Zone Header
            Paragraph zoneHeader = new Paragraph("").SetTextAlignment(TextAlignment.CENTER);
            // The creation time is converted to the requested zone before formatting, and the same
            // time appears again further down.
            zoneHeader.Add("Generada el " + $"{reportPet.CreationTime.ToTimeZone(timeZoneId):yyyy-MM-dd HH:mm:ss}" + " de la zona " + timeZoneId + "\n");
            zoneHeader.Add("===============================================");

            document.Add(zoneHeader);
            document.Add(new Paragraph("\n"));
            // Report Signature
            string javaCodeLine = "long[" + reportPet.RecurringJobId.Replace("Job=", "Job = {")
                                                                    .Replace("&typeId=", "}; long typeId = ")
                                                                    .Replace("&instanceId=", "; long instanceId = ") + ";";
            // The line is built from RecurringJobId by text replacement, so that value must not be
            // null. Example: Job=5&typeId=2&instanceId=9 becomes long[Job = {5}; long typeId = 2;
            // long instanceId = 9; printed at 4 points and right-aligned.
            document.Add(new Paragraph().Add(new Text(javaCodeLine).SetFont(Helvetica).SetItalic().SetFontSize(4)).SetTextAlignment(TextAlignment.RIGHT));
            document.Add(new Paragraph("\n"));
            // Auditory Requirement
            document.Add(new Paragraph().Add(new Text("Información Confidencial").SetFont(Helvetica).SetItalic().SetFontSize(6)).SetTextAlignment(TextAlignment.CENTER));
            document.Add(new Paragraph("\n"));
            // Creation          
            var helveticaFont = PdfFontFactory.CreateFont(StandardFonts.HELVETICA);

            // Mixes the Helvetica property with a font created on each call; the moment text comes
            // from GenerationMomentText at size 9.
            document.Add(new Paragraph().Add(new Text("Generada el ").SetFont(Helvetica).SetFontSize(9)).SetTextAlignment(TextAlignment.CENTER)
                            .Add(GenerationMomentText(reportPet.CreationTime.ToTimeZone(timeZoneId), helveticaFont, 9))
                            .Add(" de la zona ")
                            .Add(new Text(timeZoneId).SetFont(Helvetica).SetFontSize(9)));

            document.Add(new Paragraph("\n"));
            document.Add(new Paragraph("\n"));
            document.Add(CreateHeading1("MATRIZ DE DATOS"));

            document.Add(new Paragraph("\n"));

            //Table structure: 
            float[] matrixPointDataWidth = { 200f, 400f };
            // Two fixed columns of 200 and 400 points; LoadMatrixOfData fills the rows from the
            // model.
            Table matrixPointDataTable = new Table(UnitValue.CreatePointArray(matrixPointDataWidth));

            LoadMatrixOfData(tenantId, matrixPointDataTable, model);

            document.Add(matrixPointDataTable);
            // The area break starts a new page, even when there are no attachments to follow.
            document.Add(new AreaBreak());

            // Attachments must not be null; an empty list skips the section.
            if (model.Attachments.Count > 0)
            {
                document.Add(CreateHeading1("DOCUMENTOS ADJUNTOS"));

                document.Add(new Paragraph("\n"));

                float[] matrixPointDataWidth2 = { 200f, 400f };
                Table matrixPointDataTable2 = new Table(UnitValue.CreatePointArray(matrixPointDataWidth2));
                LoadDocuments(model.Attachments, matrixPointDataTable2);

                document.Add(matrixPointDataTable2);
            }

            // Close finishes the layout, writes the PDF into the stream and closes it.
            // MemoryStream.ToArray still returns the bytes afterwards, so the order must stay
            // Close and then ToArray.
            document.Close();

            return stream.ToArray();
        }

        public Paragraph CreateCaptionParagraph(string text)
        {
            return new Paragraph(text).SetFont(Helvetica).SetFontColor(ColorConstants.BLACK).SetFontSize(17.0f).SetBold();
        }

        public Paragraph CreateDataParagraph(string text)
        {
            return new Paragraph(text).SetFontSize(18);
        }

        public Paragraph CreateNotAvailableParagraph()
        {
            return new Paragraph("N/A").SetFontSize(18);
        }

        public Cell CreateTableCell(string text)
        {
            return new Cell().Add(new Paragraph(text)).SetFontSize(14);
        }

        public Cell CreateTableHeaderLeft(string text)
        {
            // The three header variants share white bold text on a dark gray background with no
            // border, and differ only in text alignment.
            return CreateTableCell(text).SetBold().SetFontColor(ColorConstants.WHITE).SetBackgroundColor(new DeviceRgb(62, 62, 62)).SetBorder(Border.NO_BORDER).SetTextAlignment(TextAlignment.LEFT);
        }

        public Cell CreateTableHeaderCenter(string text)
        {
            return CreateTableCell(text).SetBold().SetFontColor(ColorConstants.WHITE).SetBackgroundColor(new DeviceRgb(62, 62, 62)).SetBorder(Border.NO_BORDER).SetTextAlignment(TextAlignment.CENTER);
        }

        public Cell CreateTableHeaderRight(string text)
        {
            return CreateTableCell(text).SetBold().SetFontColor(ColorConstants.WHITE).SetBackgroundColor(new DeviceRgb(62, 62, 62)).SetBorder(Border.NO_BORDER).SetTextAlignment(TextAlignment.RIGHT);
        }

        public Table CreateHeading1(string text)
        {
            // A one-column, full-width table with a light blue background, used as a section
            // title.
            return new Table(1).UseAllAvailableWidth().SetBackgroundColor(LightBlue)
                .AddCell(new Cell().Add(new Paragraph(text)).SetFont(Helvetica).SetBold().SetFontColor(new DeviceRgb(54, 97, 134)).SetFontSize(22).SetBorder(Border.NO_BORDER));
        }
        #endregion

        #region Basic localization methods
        /// <summary>
        /// Each helper looks up a string by name in one localization source.
        /// </summary>
        public string LGlobals(string name) => LocalizationManager.GetSource(Source.Globals).GetString(name);
        public string LPeople(string name) => LocalizationManager.GetSource(Source.People).GetString(name);
        public string LWorkflows(string name) => LocalizationManager.GetSource(Source.Workflows).GetString(name);
        #endregion
    }
}
