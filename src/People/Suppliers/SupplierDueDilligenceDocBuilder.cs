/*
 * Renders a supplier's due-diligence record as a PDF and returns the bytes. BuildDocument writes
 * into one iText document over a memory stream in a fixed order. It starts with a logo and title
 * header, then the supplier's details, each dynamic form and the bank accounts. Next come the
 * corporate structure when it holds a person, the process comments when present, and a PEP
 * section. It ends with a footer showing the tenant-local date, the time and the page number. One
 * table variable is reused, and each section's table is added to the document before the next
 * replaces it.
 */
using Abp.Extensions;
using Peltafen.Compliance.Pdf;
using Peltafen.Compliance.People.DueDilligence;
using Peltafen.Compliance.People.Structures;
using iText.Kernel.Font;
using iText.Layout.Borders;
using iText.Layout.Element;
using iText.Layout.Properties;
using System;
using System.Linq;

namespace Peltafen.Compliance.People.Suppliers
{
    internal class SupplierDueDilligenceDocBuilder : DocBuilder
    {
        /// <summary>
        /// Supplier, SupplierDynamicFormView, BankAccounts, CorporateStructure and
        /// DueDilligenceProcess are dereferenced without checks, so all must be non-null.
        /// </summary>
        public byte[] BuildDocument(SupplierDueDilligenceDocModel model)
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
                        // The layout document comes from the inherited CreateDefaultDocument. The
                        // cell, heading and paragraph helpers used below are inherited from
                        // DocBuilder too.
                        var doc = CreateDefaultDocument(pdf);

                        #region Header

                        // Three columns in the ratio 1:3:1 across the full width: logo, title, and
                        // an empty third cell.
                        var table = new Table(UnitValue.CreatePercentArray(new float[] { 1, 3, 1 }))
                            .SetWidth(UnitValue.CreatePercentValue(100));

                        // The logo is chosen by the supplier's tenant.
                        var image = TenantSettingsHelper.GetLogo(model.Supplier.TenantId);

                        var cellImage = new Cell()
                            .SetBorder(Border.NO_BORDER)
                            .Add(new Image(image));

                        table.AddCell(cellImage);

                        var cellTitle = new Cell()
                            .SetBorder(Border.NO_BORDER)
                            .Add(new Paragraph(L("PersonDustCompanyHeading"))
                            .SetFont(PdfFontHelvetica));

                        table.AddCell(cellTitle);

                        // The empty cell completes the three-cell row.
                        var cellEmpty = CreateTableCell();
                        table.AddCell(cellEmpty);

                        doc.Add(table);

                        #endregion

                        #region Supplier Datails

                        // The details heading reuses the ClientDatails label.
                        doc.Add(CreateHeading2(L("ClientDatails")));

                        table = new Table(UnitValue.CreatePercentArray(new float[] { 1, 1 }))
                            .SetWidth(UnitValue.CreatePercentValue(100));

                        // Legal entities show the business name, an optional trade name and a
                        // single identification. Every other person type shows names, nationality
                        // and possibly several identifications.
                        if (model.Supplier.PersonTipo == PersonTipos.Juridica)
                        {
                            table.AddCell(CreateTableHeaderLeft(L("BusinessName") + ": "));
                            table.AddCell(CreateTableCell(model.Supplier.BusinessName));

                            if (!model.Supplier.BusinessCommercialTradeName.IsNullOrEmpty())
                            {
                                table.AddCell(CreateTableHeaderLeft(L("BusinessCommercialTradeName") + ": "));
                                table.AddCell(CreateTableCell(model.Supplier.BusinessCommercialTradeName));
                            }

                            table.AddCell(CreateTableHeaderLeft(L("IdentificationType") + ": "));
                            table.AddCell(CreateTableCell(model.Supplier.IdentificationType));

                            table.AddCell(CreateTableHeaderLeft(L("IdentificationNumber") + ": "));
                            table.AddCell(CreateTableCell(model.Supplier.IdentificationNumber));
                        }
                        else
                        {
                            // The name row is skipped only when both surname and name are empty.
                            if (!model.Supplier.Surname.IsNullOrEmpty() || !model.Supplier.Name.IsNullOrEmpty())
                            {
                                table.AddCell(CreateTableHeaderLeft(L("Surname") + L("Name")));
                                // The comma appears only when both parts are present. Surname S
                                // and name N give "S, N", while a name alone gives just N.
                                table.AddCell(CreateTableCell(model.Supplier.Surname + (model.Supplier.Surname.IsNullOrEmpty() || model.Supplier.Name.IsNullOrEmpty() ? "" : ", ") + model.Supplier.Name));
                            }

                            if (!model.Supplier.NationalidadNombrePais.IsNullOrEmpty())
                            {
                                table.AddCell(CreateTableHeaderLeft(L("NacionalidadNombrePais")));
                                table.AddCell(CreateTableCell(model.Supplier.NationalidadNombrePais));
                            }

                            // Several identifications arrive joined by "||" and are paired by
                            // position. Types "A||B" with numbers "1||2" give the rows "A: 1" and
                            // "B: 2". The number string must split into at least as many parts as
                            // the type string, and neither may be null.
                            var identificationTypes = model.Supplier.IdentificationType.Split("||");
                            var identificationnumbers = model.Supplier.IdentificationNumber.Split("||");

                            for (var i = 0; i < identificationTypes.Length; i++)
                            {
                                table.AddCell(CreateTableHeaderLeft(identificationTypes[i] + ": "));
                                table.AddCell(CreateTableCell(identificationnumbers[i]));
                            }
                        }

                        // Email and phone rows apply to both person kinds and are skipped when
                        // blank or whitespace.
                        if (!model.Supplier.Email.IsNullOrWhiteSpace())
                        {
                            table.AddCell(CreateTableHeaderLeft(L("PersonEmail") + ": "));
                            table.AddCell(CreateTableCell(model.Supplier.Email));
                        }

                        if (!model.Supplier.Phone.IsNullOrWhiteSpace())
                        {
                            table.AddCell(CreateTableHeaderLeft(L("PersonPhone") + ": "));
                            table.AddCell(CreateTableCell(model.Supplier.Phone));
                        }

                        doc.Add(table);

                        #endregion

                        #region Dynamic forms

                        // Each form gets its own heading and two-column table, in ascending Order.
                        foreach (var dynamicFormView in model.SupplierDynamicFormView.OrderBy(x => x.Order))
                        {
                            // With exactly one form the heading is the generic DynamicForm label.
                            // With several, each form's own name tells them apart.
                            doc.Add(CreateHeading2(model.SupplierDynamicFormView.Count() == 1 ? L("DynamicForm") : dynamicFormView.DynamicFormName));

                            table = new Table(UnitValue.CreatePercentArray(new float[] { 1, 1 }))
                                .SetWidth(UnitValue.CreatePercentValue(100));

                            foreach (var section in dynamicFormView.DynamicFormSectionViews.OrderBy(x => x.Order))
                            {
                                // A section prints only when it has fields and every field passes
                                // the visibility test. A field passes if it has no dependency, or
                                // depends on the section's first field, or its dependency value
                                // equals its dependency id, or a field of this section with the
                                // depended-on id holds exactly the required Value. Single throws
                                // when two fields of the section share that id.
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

                        #region Bank Accounts

                        // The heading and header row print even when there are no bank accounts.
                        doc.Add(CreateHeading2(L("ClientBankAccountSummary")));

                        // Five columns weighted 2:2:1:2:2; only the currency column is centred.
                        table = new Table(UnitValue.CreatePercentArray(new float[] { 2, 2, 1, 2, 2 }))
                            .SetWidth(UnitValue.CreatePercentValue(100));

                        // The first header is the BankTypeWithDash text formatted with the
                        // localized bank-name label.
                        table.AddHeaderCell(CreateTableHeaderLeft(L("BankTypeWithDash", L("BankName"))));
                        table.AddHeaderCell(CreateTableHeaderLeft(L("BankAccountBranch")));
                        table.AddHeaderCell(CreateTableHeaderCenter(L("Currency")));
                        table.AddHeaderCell(CreateTableHeaderLeft(L("BankAccountType")));
                        table.AddHeaderCell(CreateTableHeaderLeft(L("BankAccountNumber")));

                        // Accounts are sorted by bank name, one row per account.
                        foreach (var bankAccount in model.BankAccounts.OrderBy(x => x.BankName))
                        {
                            table.AddCell(CreateTableCell(bankAccount.BankName));
                            table.AddCell(CreateTableCell(bankAccount.BranchName));
                            table.AddCell(CreateTableCell(bankAccount.Currency).SetTextAlignment(TextAlignment.CENTER));
                            table.AddCell(CreateTableCell(bankAccount.AccountType));
                            table.AddCell(CreateTableCell(bankAccount.AccountNumber));
                        }

                        doc.Add(table);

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
                                // The first document of the member's individual at level 1 and at
                                // level 2 each contributes its type plus a space. A level with no
                                // match adds nothing, because a null from FirstOrDefault
                                // concatenates as an empty string.
                                table.AddCell(CreateTableCell((from d in corporateStructure.DocumentsLevel1 where d.IndividualId == corporateStructure.PersonIndividualId select d.IdentificationType + " ").FirstOrDefault() + (from d in corporateStructure.DocumentsLevel2 where d.IndividualId == corporateStructure.PersonIndividualId select d.IdentificationType + " ").FirstOrDefault()));
                                var identificationNumberCell = CreateTableCell();
                                // The two branches differ only in the capacity: level 2's when
                                // level 1 is a person, level 1's otherwise.
                                if (corporateStructure.TypeLevel1 == TypeLevels.Person)
                                {
                                    // The level 1 and level 2 numbers go in as separate paragraphs
                                    // of one cell.
                                    identificationNumberCell.Add(CreateDataParagraph((from d in corporateStructure.DocumentsLevel1 where d.IndividualId == corporateStructure.PersonIndividualId select d.IdentificationNumber).FirstOrDefault()));
                                    identificationNumberCell.Add(CreateDataParagraph((from d in corporateStructure.DocumentsLevel2 where d.IndividualId == corporateStructure.PersonIndividualId select d.IdentificationNumber).FirstOrDefault()));
                                    table.AddCell(identificationNumberCell);
                                    // The name is "Name Surname" from each level, joined by a
                                    // space, so a level with no document leaves an extra space.
                                    table.AddCell(CreateTableCell((from d in corporateStructure.DocumentsLevel1 where d.IndividualId == corporateStructure.PersonIndividualId select d.Name + " " + d.Surname).FirstOrDefault() + " " + (from d in corporateStructure.DocumentsLevel2 where d.IndividualId == corporateStructure.PersonIndividualId select d.Name + " " + d.Surname).FirstOrDefault()));
                                    table.AddCell(CreateTableCell(corporateStructure.CapacityOrJurisdictionLevel2));

                                }
                                else
                                {
                                    identificationNumberCell.Add(CreateDataParagraph((from d in corporateStructure.DocumentsLevel1 where d.IndividualId == corporateStructure.PersonIndividualId select d.IdentificationNumber).FirstOrDefault()));
                                    identificationNumberCell.Add(CreateDataParagraph((from d in corporateStructure.DocumentsLevel2 where d.IndividualId == corporateStructure.PersonIndividualId select d.IdentificationNumber).FirstOrDefault()));
                                    table.AddCell(identificationNumberCell);
                                    table.AddCell(CreateTableCell((from d in corporateStructure.DocumentsLevel1 where d.IndividualId == corporateStructure.PersonIndividualId select d.Name + " " + d.Surname).FirstOrDefault() + " " + (from d in corporateStructure.DocumentsLevel2 where d.IndividualId == corporateStructure.PersonIndividualId select d.Name + " " + d.Surname).FirstOrDefault()));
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

                        // The comments come from the due-diligence process description and are
                        // skipped when null, empty or whitespace.
                        if (!string.IsNullOrWhiteSpace(model.DueDilligenceProcess.Description))
                        {
                            doc.Add(CreateHeading2(L("Comments")));

                            table = new Table(UnitValue.CreatePercentArray(new float[] { 1 }))
                                .SetWidth(UnitValue.CreatePercentValue(100));

                            var commentCell = CreateTableCell();

                            // Newlines are stripped first. The HTML is then turned into block
                            // elements, each added to the same cell in order.
                            HtmlToBlockElements(model.DueDilligenceProcess.Description.RemoveAllNewLines(),
                                e => commentCell.Add(e));

                            table.AddCell(commentCell);

                            doc.Add(table);
                        }

                        #endregion

                        #region PEP and DueDilligences

                        doc.Add(CreateHeading2(L("IsPep")));

                        // A single-column table holding only the current-PEP text, centred.
                        table = new Table(UnitValue.CreatePercentArray(new float[] { 1 }))
                            .SetWidth(UnitValue.CreatePercentValue(100));

                        table.AddCell(CreateDataParagraph(L("IsCurrentPep")).SetTextAlignment(TextAlignment.CENTER));

                        doc.Add(table);

                        #endregion

                        #region End 
                        // The footer shows the tenant-local date, its month abbreviated in Spanish,
                        // and the time.
                        var tmpdt = DateTime.Now.ToTenantDateTime(model.Supplier.TenantId);
                        // Each Replace acts on every occurrence of its letter or abbreviation in
                        // the formatted date, not only on the first character. The time uses HH:mm
                        // on the 24-hour clock, formatted with the thread's culture. A page count
                        // of -1 drops the " de N" total. tmpdt is read once, so every page shows
                        // the same time.
                        PageNumbering(pdf, doc, (page, pages) => "  Generado por: Compliance Web - BraroNia SA Fecha: "
                                + tmpdt.ToString("dd MMM yyyy", new System.Globalization.CultureInfo("es-ES"))
                                .Replace("s", "S").Replace("e", "E")
                                .Replace("p", "P").Replace("oct", "Oct")
                                .Replace("nov", "Nov").Replace("dic", "Dic")
                                .Replace("j", "J").Replace("m", "M")
                                .Replace("a", "A").Replace("f", "F")
                                + "  Hora: " + tmpdt.ToString("HH:mm")
                                + "                                   www.peltafen.example - Organización" + " Página " + page +
                            (pages == -1 ? "" : $" de {pages}"));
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
