/*
 * Builds parts of a PDF alert report with iText. The constructor sets up the font, time zone id
 * and number formats once per service. A two-column data table lists the alert, its customer,
 * companies, addresses, workflow and earlier alert count. A documents table lists the attachments,
 * and a text shows the generation moment. Both tables fill their rows through AddRow.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using iText.IO.Font.Constants;
using iText.Kernel.Colors;
using iText.Kernel.Font;
using iText.Layout.Element;
using Peltafen.Compliance.Alerts.Operational;

namespace Peltafen.Compliance.Alerts
{
    public partial class AlertReportBuilderService
    {
        public AlertReportBuilderService()
        {
            Helvetica = PdfFontFactory.CreateFont(StandardFonts.HELVETICA);
            // Stores the server's local time zone id.
            TimeZoneId = TimeZoneInfo.Local.Id;
            // Both formats set their separators explicitly instead of taking them from the server
            // culture; the decimal format keeps two decimal digits.
            DecimalNumberFormatInfo = new NumberFormatInfo { NumberDecimalDigits = 2, NumberDecimalSeparator = ".", NumberGroupSeparator = "," };
            IntegerNumberFormatInfo = new NumberFormatInfo { NumberDecimalDigits = 0, NumberGroupSeparator = "," };
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// When the alert was raised, and the ids of its jobs, rule and workflow instance.
        /// </summary>
        private (DateTime CreationTime, string RecurringJobId) ResolveReport(AlertReportModel model)
        {
            // Null Jobs count as none. Jobs 7 and 9, rule 3 and instance "abc" give "Job=7,
            // 9&typeId=3&instanceId=abc", and a missing instance leaves instanceId empty.
            var jobs = string.Join(", ", (model.Jobs ?? new List<Workflows.JobDto>()).Select(j => j.Id));
            return (model.Alert.CreationTime, $"Job={jobs}&typeId={model.Alert.RuleId}&instanceId={model.WorkflowInstance?.Id}");
        }

        private Text GenerationMomentText(DateTime moment, PdfFont font, int fontSize)
        {
            // Printed as year-month-day with a 24-hour clock, exactly as given, with no zone
            // conversion.
            return new Text($"{moment:yyyy-MM-dd HH:mm:ss}").SetFont(font).SetFontSize(fontSize);
        }

        /// <summary>
        /// The alert, its customer with the companies of its structure and its addresses, and its workflow.
        /// </summary>
        private void LoadMatrixOfData(int tenantId, Table table, AlertReportModel model)
        {
            // Customer and CorporateStructure must be non-null, while Domicilios, WorkflowInstance
            // and History may be null.
            table.AddCell(CreateTableHeaderLeft("Dato")).AddCell(CreateTableHeaderLeft("Valor"));
            AddRow(table, "Alerta", model.Alert.Id.ToString(IntegerNumberFormatInfo));
            AddRow(table, "Regla", model.Alert.RuleName);
            AddRow(table, "Incumplimiento", model.Alert.IsViolation ? "Sí" : "No");
            AddRow(table, "Cliente", model.Customer.RazonSocial);
            foreach (var company in model.CorporateStructure)
            {
                AddRow(table, "Empresa", company.RazonSocial);
            }

            foreach (var domicilio in model.Domicilios ?? new List<People.DomicilioDto>())
            {
                AddRow(table, "Domicilio", $"{domicilio.PrimaryStreetName} {domicilio.PrimaryStreetNumber}, {domicilio.City}, {domicilio.Province}, {domicilio.Country} {domicilio.PostalCode}");
            }

            AddRow(table, "Flujo de trabajo", model.WorkflowInstance?.Id);
            AddRow(table, "Alertas anteriores", (model.History?.Count ?? 0).ToString(IntegerNumberFormatInfo));
        }

        private void LoadDocuments(List<AlertAttachmentDto> attachments, Table table)
        {
            table.AddCell(CreateTableHeaderLeft("Documento")).AddCell(CreateTableHeaderLeft("Descripción"));
            // An empty list leaves only the header row.
            foreach (var attachment in attachments)
            {
                AddRow(table, attachment.FileName, attachment.Description);
            }
        }

        private void AddRow(Table table, string caption, string value)
        {
            // The caption cell gets the light gray background; a null or empty value prints as
            // N/A.
            table.AddCell(CreateTableCell(caption).SetBackgroundColor(LightGray)).AddCell(CreateTableCell(string.IsNullOrEmpty(value) ? "N/A" : value));
        }
    }

    /// <summary>
    /// A text in the report's heading colour.
    /// </summary>
    public class GradientText : Text
    {
        public GradientText(string text) : base(text)
        {
            // Every instance gets the same solid RGB colour and bold weight.
            SetFontColor(new DeviceRgb(54, 97, 134));
            SetBold();
        }
    }
}
