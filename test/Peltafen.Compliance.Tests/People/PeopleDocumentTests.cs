/*
 * Tests the KYC and supplier due diligence PDF builders directly, with no service or database
 * involved. Each test builds a model by hand, renders it to bytes and searches the decoded page
 * content streams for expected text. View produces a form view with one form and one section, used
 * as the dynamic form part of both models. The constructor forwards settings and localization
 * before any builder runs.
 */
using System.Linq;
using System.Text;
using Abp.Configuration;
using Abp.Localization;
using Peltafen.Compliance.Data.DynamicForms;
using Peltafen.Compliance.People;
using Peltafen.Compliance.People.Customers;
using Peltafen.Compliance.People.DueDilligence;
using Peltafen.Compliance.People.Structures;
using Peltafen.Compliance.People.Suppliers;
using Xunit;

namespace Peltafen.Compliance.Tests.People
{
    public class PeopleDocumentTests : ComplianceTestBase
    {
        public PeopleDocumentTests()
        {
            StaticContainer.Forward(LocalIocManager, typeof(ISettingManager), typeof(ILocalizationManager));
        }

        /// <summary>
        /// The text the pages draw.
        /// </summary>
        private static string ContentOf(byte[] pdf)
        {
            // Pages are numbered from 1, so the range covers 1 to NumberOfPages. Latin-1 maps each
            // byte to one char, so literal strings in the streams can be matched directly.
            var reader = new iTextSharp.text.pdf.PdfReader(pdf);
            return string.Concat(Enumerable.Range(1, reader.NumberOfPages).Select(p => Encoding.Latin1.GetString(reader.GetPageContent(p))));
        }

        /// <summary>
        /// Returns a form view with one form, KYC, one section, Origen, and one field, f1. The
        /// field is named after the argument and carries the value.
        /// </summary>
        private static FormView View(string field, string value)
        {
            var section = new DynamicFormSectionView { DynamicFormSectionName = "Origen" };
            section.DynamicFormFieldViews.Add(new FormViewControl { Config = new DynFormControl { ID = "f1", Name = field }, Value = value });
            return new FormView { new DynamicFormView { DynamicFormName = "KYC", DynamicFormSectionViews = { section } } };
        }

        [Fact]
        public void The_kyc_and_due_diligence_reports_are_pdfs_of_their_models()
        {
            // A person member with a 40 percent share and one identification document. The report
            // is expected to show it as Luis Gomez and 40 %.
            var member = new CorporateStructureDto
            {
                TypeLevel1 = TypeLevels.Person, PersonIndividualId = 1, ParticipationPercentage = 40,
                DocumentsLevel1 = { new CorporateStructureDocumentDto { IndividualId = 1, IdentificationType = "DNI", IdentificationNumber = "27", Name = "Luis", Surname = "Gomez" } }
            };
            // The identification fields hold two entries joined by ||. The asserts expect the RUC
            // label and the number 2030111 in the text.
            var kyc = new CustomerKycDocBuilder().BuildDocument(new CustomerKycDocModel
            {
                Customer = new CustomerDto { TenantId = AbpSession.TenantId.Value, Surname = "Perez", Name = "Ana", IdentificationType = "DNI||RUC", IdentificationNumber = "30111||2030111" },
                CustomerDynamicFormView = View("Fondos", "Ahorros"),
                Comments = "<p>Cliente <b>verificado</b></p>",
                CorporateStructure = { member }
            });
            var dueDilligence = new SupplierDueDilligenceDocBuilder().BuildDocument(new SupplierDueDilligenceDocModel
            {
                Supplier = new SupplierDto { TenantId = AbpSession.TenantId.Value, PersonTipo = PersonTipos.Juridica, BusinessName = "Acme SA", IdentificationType = "RUC", IdentificationNumber = "2030111" },
                SupplierDynamicFormView = View("Rubro", "Servicios"),
                DueDilligenceProcess = new DueDilligenceProcessDto { Description = "Sin observaciones" },
                BankAccounts = { new SupplierBankAccountDto { BankName = "Banco Uno", Currency = "PEN", AccountNumber = "001-2" } }
            });

            var kycText = ContentOf(kyc);
            // The page footers differ between the builders: Pág. 1 here and Página 1 in the due
            // diligence report.
            Assert.All(new[] { "Perez, Ana", "RUC:", "2030111", "Ahorros", "Luis Gomez", "40 %", "verificado", "Pág. 1" }, t => Assert.Contains(t, kycText));
            var dueDilligenceText = ContentOf(dueDilligence);
            Assert.All(new[] { "Acme SA", "Servicios", "Banco Uno", "001-2", "Sin observaciones", "Página 1" }, t => Assert.Contains(t, dueDilligenceText));
        }

        [Fact]
        public void Each_form_section_name_stands_above_its_own_fields_after_an_empty_first_section()
        {
            // The first section has a name but no fields.
            var form = new DynamicFormView { DynamicFormSectionViews = { new DynamicFormSectionView { DynamicFormSectionName = "Vacia" } } };
            // Appends the Origen sections of two one-field views. The form then has three
            // sections: Vacia, Origen holding Fondos, and Origen holding Rubro.
            form.DynamicFormSectionViews.AddRange(View("Fondos", "Ahorros")[0].DynamicFormSectionViews.Concat(View("Rubro", "Servicios")[0].DynamicFormSectionViews));
            // Renames the third section so its heading, Actividad, can be located in the text.
            form.DynamicFormSectionViews[2].DynamicFormSectionName = "Actividad";
            var kyc = new CustomerKycDocBuilder().BuildDocument(new CustomerKycDocModel { Customer = new CustomerDto { TenantId = AbpSession.TenantId.Value, IdentificationType = "DNI", IdentificationNumber = "30111" }, CustomerDynamicFormView = new FormView { form } });
            var dueDilligence = new SupplierDueDilligenceDocBuilder().BuildDocument(new SupplierDueDilligenceDocModel { Supplier = new SupplierDto { TenantId = AbpSession.TenantId.Value, IdentificationType = "RUC", IdentificationNumber = "2030111" }, SupplierDynamicFormView = new FormView { form }, DueDilligenceProcess = new DueDilligenceProcessDto() });

            // Ahorros, the value in the second section, must be drawn before the third section's
            // heading. This shows each heading stays with its own fields even after an empty first
            // section.
            Assert.All(new[] { ContentOf(kyc), ContentOf(dueDilligence) }, text => Assert.True(text.IndexOf("Ahorros") < text.IndexOf("Actividad")));
        }
    }
}
