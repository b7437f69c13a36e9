/*
 * Renders a customer's know-your-customer record as a PDF and returns the bytes. BuildDocument
 * writes into one iText document over a memory stream in a fixed order. It starts with a logo and
 * title header, then the customer's details and each dynamic form. Next come the corporate
 * structure when it holds a person, the comments when present, and a responsibility-type row. It
 * ends with a footer showing the tenant-local print date, the time and the page number. One table
 * variable is reused, and each section's table is added to the document before the next section
 * replaces it.
 */
using Abp.Extensions;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Data.DynamicForms;
using Peltafen.Compliance.Pdf;
using Peltafen.Compliance.People.Structures;
using iText.Kernel.Font;
using iText.Layout.Borders;
using iText.Layout.Element;
using iText.Layout.Properties;
using System;
using System.Linq;

namespace Peltafen.Compliance.People.Customers
{
    internal partial class CustomerKycDocBuilder
    {
        /// <summary>
        /// Customer, CustomerDynamicFormView and CorporateStructure are dereferenced without
        /// checks, so all three must be non-null. Comments may be null, because it is tested before
        /// use.
        /// </summary>
        public byte[] BuildDocument(CustomerKycDocModel model)
        {
            // The nested usings close the document, the PDF and the writer before stream.ToArray
            // runs, so the returned bytes hold the finished file. MemoryStream.ToArray still works
            // after the stream is closed.
            using (var stream = new System.IO.MemoryStream())
            {
                using (var writer = new iText.Kernel.Pdf.PdfWriter(stream))
                {
                    using (var pdf = new iText.Kernel.Pdf.PdfDocument(writer))
                    {
                        // A plain iText layout Document, with the library's default page size and
                        // margins.
                        var doc = new iText.Layout.Document(pdf);
                        
                        #region Header

                        // Three columns in the ratio 1:3:1 across the full width: logo, title, and
                        // an empty third cell.
                        var table = new Table(UnitValue.CreatePercentArray(new float[] { 1, 3, 1 }))
                            .SetWidth(UnitValue.CreatePercentValue(100));

                        // The logo is chosen by the customer's tenant.
                        var image = TenantSettingsHelper.GetLogo(model.Customer.TenantId);

                        var cellImage = new Cell()
                            .SetBorder(Border.NO_BORDER)
                            .Add(new Image(image));

                        var cellTitle = new Cell()
                            .SetBorder(Border.NO_BORDER)
                            .Add(new Paragraph(L("PersonDustCompanyHeading"))
                            .SetFont(PdfFontHelvetica));

                        // The empty cell completes the three-cell row, so the table holds exactly
                        // one row.
                        var cellEmpty = CreateTableCell();

                        table.AddCell(cellImage);
                        table.AddCell(cellTitle);
                        table.AddCell(cellEmpty);

                        doc.Add(table);

                        #endregion

                        #region Customer Datails

                        doc.Add(CreateHeading2(L("ClientDatails")));

                        // Label and value pairs fill a two-column table, one pair per row.
                        table = new Table(UnitValue.CreatePercentArray(new float[] { 1, 1 }))
                            .SetWidth(UnitValue.CreatePercentValue(100));

                        // Legal entities show the business name, an optional trade name and a
                        // single identification. Every other person type shows names, nationality
                        // and possibly several identifications.
                        if (model.Customer.PersonTipo == PersonTipos.Juridica)
                        {
                            table.AddCell(CreateTableHeaderLeft(L("BusinessName") + ": "));
                            table.AddCell(CreateTableCell(model.Customer.BusinessName));

                            if (!model.Customer.BusinessCommercialTradeName.IsNullOrEmpty())
                            {
                                table.AddCell(CreateTableHeaderLeft(L("BusinessCommercialTradeName") + ": "));
                                table.AddCell(CreateTableCell(model.Customer.BusinessCommercialTradeName));
                            }

                            table.AddCell(CreateTableHeaderLeft(L("IdentificationType") + ": "));
                            table.AddCell(CreateTableCell(model.Customer.IdentificationType));

                            table.AddCell(CreateTableHeaderLeft(L("IdentificationNumber") + ": "));
                            table.AddCell(CreateTableCell(model.Customer.IdentificationNumber));
                        }
                        else
                        {
                            // The name row is skipped only when both surname and name are empty.
                            if (!model.Customer.Surname.IsNullOrEmpty() || !model.Customer.Name.IsNullOrEmpty())
                            {
                                table.AddCell(CreateTableHeaderLeft(L("Surname") + L("Name")));
                                // The comma appears only when both parts are present. Surname S
                                // and name N give "S, N", while a name alone gives just N.
                                table.AddCell(CreateTableCell(model.Customer.Surname + (model.Customer.Surname.IsNullOrEmpty() || model.Customer.Name.IsNullOrEmpty() ? "" : ", ") + model.Customer.Name));
                            }

                            if (!model.Customer.NationalidadNombrePais.IsNullOrEmpty())
                            {
                                table.AddCell(CreateTableHeaderLeft(L("NacionalidadNombrePais")));
                                table.AddCell(CreateTableCell(model.Customer.NationalidadNombrePais));
                            }

                            // Several identifications arrive joined by "||" in both strings and
                            // are paired by position. Types "A||B" with numbers "1||2" give the
                            // rows "A: 1" and "B: 2". The number string must split into at least
                            // as many parts as the type string, and neither string may be null.
                            var identificationTypes = model.Customer.IdentificationType.Split("||");
                            var identificationnumbers = model.Customer.IdentificationNumber.Split("||");

                            for (var i = 0; i < identificationTypes.Length; i++)
                            {
                                table.AddCell(CreateTableHeaderLeft(identificationTypes[i] + ": "));
                                table.AddCell(CreateTableCell(identificationnumbers[i]));
                            }
                        }

                        // Email and phone rows apply to both person kinds and are skipped when
                        // blank or whitespace.
                        if (!model.Customer.Email.IsNullOrWhiteSpace())
                        {
                            table.AddCell(CreateTableHeaderLeft(L("PersonEmail") + ": "));
                            table.AddCell(CreateTableCell(model.Customer.Email));
                        }

                        if (!model.Customer.Phone.IsNullOrWhiteSpace())
                        {
                            table.AddCell(CreateTableHeaderLeft(L("PersonPhone") + ": "));
                            table.AddCell(CreateTableCell(model.Customer.Phone));
                        }

                        // These four rows always print. For ClientType and Status, 0 selects the
                        // first label of the pair and any other value the second. This is the
                        // order CustomerDataServices passes to ToOption when importing.
                        table.AddCell(CreateTableHeaderLeft(L("RelationIsTaxCondominio") + ": "));
                        table.AddCell(CreateTableCell(model.Customer.CondominioFiscal ? L("Yes") : L("No")));

                        table.AddCell(CreateTableHeaderLeft(L("ClientTypeLabel") + ": "));
                        table.AddCell(CreateTableCell(model.Customer.ClientType == 0 ? L("ClientTypeUnicTime") : L("Permanent")));

                        table.AddCell(CreateTableHeaderLeft(L("Status") + ": "));
                        table.AddCell(CreateTableCell(model.Customer.Status == 0 ? L("Pending") : L("Active")));

                        table.AddCell(CreateTableHeaderLeft(L("AppliesReport") + ": "));
                        table.AddCell(CreateTableCell(model.Customer.AppliesReport ? L("Yes") : L("No")));

                        doc.Add(table);

                        #endregion

                        #region Dynamic forms

                        // Each form gets its own heading and two-column table, in ascending Order.
                        foreach (var dynamicFormView in model.CustomerDynamicFormView.OrderBy(x => x.Order))
                        {
                            // With exactly one form the heading is the generic DynamicForm label.
                            // With several, each form's own name tells them apart.
                            doc.Add(CreateHeading2(model.CustomerDynamicFormView.Count() == 1 ? L("DynamicForm") : dynamicFormView.DynamicFormName));

                            table = new Table(UnitValue.CreatePercentArray(new float[] { 1, 1 }))
                                .SetWidth(UnitValue.CreatePercentValue(100));

                            foreach (var section in dynamicFormView.DynamicFormSectionViews.OrderBy(x => x.Order))
                            {
                                // A section prints only when it has fields and every field passes
                                // the visibility test. A field passes if it has no dependency, or
                                // depends on the section's first field, or its dependency value
                                // equals its dependency id, or a field of this section with the
                                // depended-on id holds exactly the required Value. Single throws
                                // when two fields of the section share that id, so field ids must
                                // be unique within a section.
                                var doIt = section.DynamicFormFieldViews.Any() && section.DynamicFormFieldViews.All(f =>
                                    f.DependsOnDynamicFormFieldId == null ||
                                    f.DependsOnDynamicFormFieldId == section.DynamicFormFieldViews.First().DynamicFormFieldId ||
                                    f.DependsOnDynamicFormFieldValue == f.DependsOnDynamicFormFieldId ||
                                    (section.DynamicFormFieldViews.Any(d => d.DynamicFormFieldId == f.DependsOnDynamicFormFieldId) && section.DynamicFormFieldViews.Single(d => d.DynamicFormFieldId == f.DependsOnDynamicFormFieldId).Value == f.DependsOnDynamicFormFieldValue)
                                );

                                // One hidden field hides the whole section, heading included.
                                if (!doIt) continue;

                                // The section name takes the left cell and an empty cell closes
                                // the row, keeping the two-column grid aligned.
                                table.AddCell(CreateTableHeaderLeft(section.DynamicFormSectionName)).AddCell(CreateTableCell());

                                foreach (var field in section.DynamicFormFieldViews.OrderBy(x => x.Order))
                                {
                                    // The same visibility test, applied to this one field.
                                    doIt = (field.DependsOnDynamicFormFieldId == section.DynamicFormFieldViews.First().DynamicFormFieldId ||
                                        field.DependsOnDynamicFormFieldId == null ||
                                        field.DependsOnDynamicFormFieldValue == field.DependsOnDynamicFormFieldId ||
                                        (section.DynamicFormFieldViews.Any(d => d.DynamicFormFieldId == field.DependsOnDynamicFormFieldId) && section.DynamicFormFieldViews.Single(d => d.DynamicFormFieldId == field.DependsOnDynamicFormFieldId).Value == field.DependsOnDynamicFormFieldValue));

                                    if (!doIt)
                                        continue;

                                    table.AddCell(CreateTableHeaderLeft(field.DynamicFormFieldName + ": "));
                                    // A null value prints the not-available paragraph. An empty
                                    // string still goes through CreateTableCell as text.
                                    table.AddCell(field.Value != null ? CreateTableCell(field.Value) : CreateTableCell().Add(CreateNotAvailableParagraph()));

                                    // Once a printed field depends on the first field of the
                                    // form's first listed section, the rest of this section is
                                    // skipped. That first field is taken in list order, not by
                                    // Order.
                                    if (field.DependsOnDynamicFormFieldId == dynamicFormView.DynamicFormSectionViews.SelectMany(x => x.DynamicFormFieldViews).First().DynamicFormFieldId)
                                        break;
                                }
                            }

                            doc.Add(table);
                        }
                        #endregion

                        #region Corporate Structure

                        // Each lookup returns its level value from the first member whose level 1
                        // or level 2 is a person. With no such member, all four return the
                        // default, and the section with its heading is skipped.
                        var printCorporateStructure = (from d in model.CorporateStructure where d.TypeLevel1 == TypeLevels.Person select d.TypeLevel1).FirstOrDefault() != null
                                                        || (from d in model.CorporateStructure where d.TypeLevel1 == TypeLevels.Person select d.TypeLevel2).FirstOrDefault() != null
                                                        || (from d in model.CorporateStructure where d.TypeLevel2 == TypeLevels.Person select d.TypeLevel1).FirstOrDefault() != null
                                                        || (from d in model.CorporateStructure where d.TypeLevel2 == TypeLevels.Person select d.TypeLevel2).FirstOrDefault() != null;

                        if (printCorporateStructure)
                        {
                            doc.Add(CreateHeading2(L("PersonCorporateStructureTitle")));

                            // Six columns weighted 1:3:5:2:2:2, for type, number, name, capacity,
                            // percentage and PEP. AddHeaderCell puts the labels in the table
                            // header.
                            table = new Table(UnitValue.CreatePercentArray(new float[] { 1, 3, 5, 2, 2, 2 }))
                                .SetWidth(UnitValue.CreatePercentValue(100));

                            table.AddHeaderCell(CreateTableHeaderLeft(L("PersonCorporateStructureIdentificationType")));
                            table.AddHeaderCell(CreateTableHeaderLeft(L("PersonCorporateStructureIdentificationNumber")));
                            table.AddHeaderCell(CreateTableHeaderLeft(L("PersonCorporateStructureName")));
                            table.AddHeaderCell(CreateTableHeaderLeft(L("PersonCorporateStructureCapacidadJuridica")));
                            table.AddHeaderCell(CreateTableHeaderLeft(L("PersonCorporateStructureParticipationPercentage")));
                            table.AddHeaderCell(CreateTableHeaderLeft(L("PersonCorporateStructureIsPEP")));

                            // The rows are the members with a person at level 1 or level 2, in
                            // list order.
                            foreach (var corporateStructure in from d in model.CorporateStructure where d.TypeLevel1 == TypeLevels.Person || d.TypeLevel2 == TypeLevels.Person select d)
                            {
                                // For each of the three document levels, the first document of the
                                // member's individual contributes its type plus a space. A level
                                // with no match adds nothing, because a null from FirstOrDefault
                                // concatenates as an empty string.
                                var identificationTypeCell = CreateTableCell((from d in corporateStructure.DocumentsLevel1 where d.IndividualId == corporateStructure.PersonIndividualId select d.IdentificationType + " ").FirstOrDefault() + (from d in corporateStructure.DocumentsLevel2 where d.IndividualId == corporateStructure.PersonIndividualId select d.IdentificationType + " ").FirstOrDefault() + (from d in corporateStructure.DocumentsLevel3 where d.IndividualId == corporateStructure.PersonIndividualId select d.IdentificationType + " ").FirstOrDefault());
                                // When level 1 is a person, the number comes from level 1
                                // documents only and the capacity from level 2. Otherwise, the
                                // numbers of all three levels are joined with no separator and the
                                // capacity comes from level 1.
                                if (corporateStructure.TypeLevel1 == TypeLevels.Person)
                                {
                                    // The member's own identification type, if set, is added as a
                                    // second paragraph under the document types.
                                    if (!String.IsNullOrEmpty(corporateStructure.IdentificationType))
                                    {
                                        identificationTypeCell.Add(CreateDataParagraph(corporateStructure.IdentificationType));
                                    }
                                    table.AddCell(identificationTypeCell);
                                    table.AddCell(CreateTableCell((from d in corporateStructure.DocumentsLevel1 where d.IndividualId == corporateStructure.PersonIndividualId select d.IdentificationNumber).FirstOrDefault()));
                                    // The name is "Name Surname" from each level, joined by single
                                    // spaces, so a level with no document leaves an extra space.
                                    table.AddCell(CreateTableCell((from d in corporateStructure.DocumentsLevel1 where d.IndividualId == corporateStructure.PersonIndividualId select d.Name + " " + d.Surname).FirstOrDefault() + " " + (from d in corporateStructure.DocumentsLevel2 where d.IndividualId == corporateStructure.PersonIndividualId select d.Name + " " + d.Surname).FirstOrDefault() + " " + (from d in corporateStructure.DocumentsLevel3 where d.IndividualId == corporateStructure.PersonIndividualId select d.Name + " " + d.Surname).FirstOrDefault()));
                                    table.AddCell(CreateTableCell(corporateStructure.CapacityOrJurisdictionLevel2));

                                }
                                else
                                {
                                    if (!String.IsNullOrEmpty(corporateStructure.IdentificationType))
                                    {
                                        identificationTypeCell.Add(CreateDataParagraph(corporateStructure.IdentificationType));
                                    }
                                    table.AddCell(identificationTypeCell);
                                    table.AddCell(CreateTableCell((from d in corporateStructure.DocumentsLevel1 where d.IndividualId == corporateStructure.PersonIndividualId select d.IdentificationNumber).FirstOrDefault() + (from d in corporateStructure.DocumentsLevel2 where d.IndividualId == corporateStructure.PersonIndividualId select d.IdentificationNumber).FirstOrDefault() + (from d in corporateStructure.DocumentsLevel3 where d.IndividualId == corporateStructure.PersonIndividualId select d.IdentificationNumber).FirstOrDefault()));
                                    table.AddCell(CreateTableCell((from d in corporateStructure.DocumentsLevel1 where d.IndividualId == corporateStructure.PersonIndividualId select d.Name + " " + d.Surname).FirstOrDefault() + " " + (from d in corporateStructure.DocumentsLevel2 where d.IndividualId == corporateStructure.PersonIndividualId select d.Name + " " + d.Surname).FirstOrDefault() + " " + (from d in corporateStructure.DocumentsLevel3 where d.IndividualId == corporateStructure.PersonIndividualId select d.Name + " " + d.Surname).FirstOrDefault()));
                                    table.AddCell(CreateTableCell(corporateStructure.CapacityOrJurisdictionLevel1));
                                }
                                // The percentage prints as stored, followed by " %".
                                table.AddCell(CreateTableCell(corporateStructure.ParticipationPercentage + " %"));
                                // A PEP flag at level 1 wins over level 2. The cell shows category
                                // and description joined by " - ", or the localized PEPFlag_No
                                // text when neither level is PEP.
                                table.AddCell(CreateTableCell(corporateStructure.IsPEPLevel1 ? corporateStructure.PEPCategoryLevel1 + " - " + corporateStructure.PEPDescriptionLevel1 : corporateStructure.IsPEPLevel2 ? corporateStructure.PEPCategoryLevel2 + " - " + corporateStructure.PEPDescriptionLevel2 : L("PEPFlag_No")));
                            }

                            doc.Add(table);
                        }

                        #endregion

                        #region Comments

                        // The comments section is skipped for null, empty or whitespace-only text.
                        if (!string.IsNullOrWhiteSpace(model.Comments))
                        {
                            doc.Add(CreateHeading2(L("Comments")));

                            table = new Table(UnitValue.CreatePercentArray(new float[] { 1 }))
                                .SetWidth(UnitValue.CreatePercentValue(100));

                            var commentCell = CreateTableCell();

                            // Newlines are stripped first. The HTML is then turned into block
                            // elements, each added to the same cell in order.
                            HtmlToBlockElements(model.Comments.RemoveAllNewLines(),
                                e => commentCell.Add(e));

                            table.AddCell(commentCell);

                            doc.Add(table);
                        }

                        #endregion

                        #region PEP and DueDilligences

                        doc.Add(CreateHeading2(L("IsPep")));

                        // Two columns weighted 5:2: the current-PEP text and the responsibility
                        // type.
                        table = new Table(UnitValue.CreatePercentArray(new float[] { 5, 2 }))
                            .SetWidth(UnitValue.CreatePercentValue(100));

                        // A paragraph goes where a cell is expected; Table.AddCell wraps a block
                        // element in a cell of its own.
                        table.AddCell(CreateDataParagraph(L("IsCurrentPep")).SetTextAlignment(TextAlignment.CENTER));

                        string responsibilityType = default;
                        // Primary, Secondary and Any map to their localized labels. Any other
                        // value leaves responsibilityType null.
                        switch (model.Customer.ResponsibilityType)
                        {
                            case ResponsibilityTypes.Primary:
                                responsibilityType = L("ResponsibilityType_Primary");
                                break;
                            case ResponsibilityTypes.Secondary:
                                responsibilityType = L("ResponsibilityType_Secondary");
                                break;
                            case ResponsibilityTypes.Any:
                                responsibilityType = L("ResponsibilityType_Any");
                                break;
                            default:
                                break;
                        }
                        table.AddCell(CreateTableCell(responsibilityType).SetTextAlignment(TextAlignment.CENTER));

                        doc.Add(table);


                        #region Encabezado Fecha   

                        #region Armado de Fecha

                        // The day and the full month name in Spanish, with " de " between them.
                        string tmpDateFull = DateTime.Now.ToTenantDateTime(model.Customer.TenantId).ToString("d 'de' MMMM", new System.Globalization.CultureInfo("es-ES"));
                        // Isolates the month. "D de marzo" becomes "D-marzo", which then splits
                        // into the day and the month name.
                        var tmpStr1 = tmpDateFull.Replace(" de ", "-");
                        var tmpStr1Arr = tmpStr1.Split("-");

                        var tmpLine = "";

                        // Upper-cases the month's first letter so it can match the switch cases:
                        // "marzo" becomes "Marzo".
                        tmpLine = tmpStr1Arr[1].Substring(0, 1).ToUpper() + tmpStr1Arr[1].Substring(1, tmpStr1Arr[1].Length - 1);


                        // The last two digits of the year, taken from the server's DateTime.Now. A
                        // year ending in 24 gives "/24".
                        var res = "/" + DateTime.Now.Year.ToString().Substring(2, 2);

                        // Each Spanish month name becomes its three-letter Spanish abbreviation in
                        // front of the year: "Marzo" with "/24" gives "Mar/24".
                        switch (tmpLine)
                        {
                            case "Enero":
                                res = "Ene" + res;
                                break;
                            case "Febrero":
                                res = "Feb" + res;
                                break;
                            case "Marzo":
                                res = "Mar" + res;
                                break;
                            case "Abril":
                                res = "Abr" + res;
                                break;
                            case "Mayo":
                                res = "May" + res;
                                break;
                            case "Junio":
                                res = "Jun" + res;
                                break;
                            case "Julio":
                                res = "Jul" + res;
                                break;
                            case "Agosto":
                                res = "Ago" + res;
                                break;
                            case "Septiembre":
                                res = "Sep" + res;
                                break;
                            case "Octubre":
                                res = "Oct" + res;
                                break;
                            case "Noviembre":
                                res = "Nov" + res;
                                break;
                            case "Diciembre":
                                res = "Dic" + res;
                                break;
                            // A month name that matches no case falls back to "Jan".
                            default:
                                res = "Jan" + res;
                                break;
                        }

                        // The day goes in front, so day 5 gives "5/Mar/24". Days below 10 have one
                        // digit, because the format uses d.
                        res = tmpStr1Arr[0] + "/" + res;

                        tmpLine = res;

                        #endregion

                        #region fecha ajustada

                        // A second read of the tenant-local time, separate from the one used for
                        // the date.
                        var tmpdt = DateTime.Now.ToTenantDateTime(model.Customer.TenantId);

                        // The hour and minute on the 12-hour clock, then the am/pm marker.
                        var tmpStr = tmpdt.ToString("hh:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                        // Splits into hours, minutes and seconds; only hours and minutes are used
                        // later.
                        var tmpStrArr = tmpStr.Split(":");

                        // The invariant culture supplies the AM/PM designator.
                        tmpStr = tmpdt.ToString("tt", System.Globalization.CultureInfo.InvariantCulture);

                        // Lowercase markers are raised to upper case; any other value passes
                        // through unchanged.
                        switch (tmpStr)
                        {
                            case "am":
                                tmpStr = "AM";
                                break;
                            case "pm":
                                tmpStr = "PM";
                                break;
                            default:
                                break;
                        }

                        // Hours and minutes followed by the marker: "03:07:09" in the afternoon
                        // gives "03:07 PM".
                        tmpStr = tmpStrArr[0] + ":" + tmpStrArr[1] + " " + tmpStr;

                        // Three spaces separate date and time, as in "5/Mar/24   03:07 PM".
                        tmpLine += "   " + tmpStr;


                        #endregion

                        #endregion




                        #region End 
                        // The callback receives the page number and the page count; a count of -1
                        // leaves out the " de N" total. tmpLine is fixed before this call, so
                        // every page shows the same print time.
                        PageNumbering(pdf, doc, (page, pages) => "  Fecha y Hora de Impresión: " + tmpLine + " Pág. " + page +
                            (pages == -1 ? "" : $" de {pages}"));

                        #endregion

                        #endregion

                        // Closing the layout document finishes the PDF before the byte array is
                        // read.
                        doc.Close();
                    }
                }

                return stream.ToArray();
            }
        }
    }
}
