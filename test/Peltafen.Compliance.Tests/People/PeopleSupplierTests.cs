/*
 * Drives the supplier side of the people application service. A supplier is created on a seeded
 * person and must get its sequential code, matrix, assignee and branch. The tests also cover the
 * due-diligence list, report and negation document, the supplier's bank accounts and documents,
 * and refusals for an unknown company or another tenant. AddPerson relies on a branch with code
 * "001" already existing for the tenant. AddSupplier writes supplier rows directly, bypassing the
 * service, so later calls have something to read. State builds up within each test, so the steps
 * must run in the order written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.Authorization.Users;
using Abp.Configuration;
using Abp.Domain.Repositories;
using Abp.Events.Bus;
using Abp.Localization;
using Abp.UI;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.Authorization.Roles;
using Peltafen.Compliance.Commons;
using Peltafen.Compliance.Core.AutoTasks.BackgroundJobs.StandardJobs.BackgroundWorks;
using Peltafen.Compliance.Data.DynamicForms;
using Peltafen.Compliance.People;
using Peltafen.Compliance.People.DueDilligence;
using Peltafen.Compliance.People.Events;
using Peltafen.Compliance.People.Structures;
using Peltafen.Compliance.People.Suppliers;
using Peltafen.Compliance.Storage;
using Xunit;

namespace Peltafen.Compliance.Tests.People
{
    public class PeopleSupplierTests : PeopleAppServiceTestBase
    {
        /// <summary>
        /// Seeds a legal person (PersonType "1") owned by the tenant's own company and by the
        /// branch with code "001". Single throws if that branch is absent. The given name/value
        /// pairs become the person's dynamic form answers.
        /// </summary>
        private long AddPerson(params (string Name, string Value)[] form)
        {
            var branch = UsingDbContext(c => c.Sucursales.Single(s => s.TenantId == TenantId && s.Code == "001").Id);
            return Add(new Person { TenantId = TenantId, CompanyId = TenantId, SucursalId = branch, PersonType = "1", DynamicFormData = Form(form) });
        }

        private long AddSupplier(long person)
        {
            // Stored directly in state 0, created by the session user, so service reads find a
            // supplier without going through creation.
            return Add(new Supplier { TenantId = TenantId, PersonId = person, PersonIdTenantId = TenantId, SupplierName = "Acme SA", State = 0, CreatorUserId = AbpSession.UserId });
        }

        private SupplierEditInput SupplierInput(long person, long register)
        {
            // RegisterPspId points at the descriptive that selects the code sequence. RTN is later
            // found on the person as its TaxIdNumber.
            return new SupplierEditInput { PersonId = person, PersonIdTenantId = TenantId, PersonType = "1", SupplierName = "Acme SA", EbankAltaTenantId = TenantId, RegisterPspId = register, RTN = "20301" };
        }

        [Fact]
        public async Task A_supplier_takes_the_next_psp_code_its_matrix_branch_and_assignee_tells_its_creation_and_is_deleted()
        {
            var created = new List<SupplierCreatedEventData>();
            // Collects every SupplierCreatedEventData raised on the bus, so the test can check
            // that exactly one creation event was raised.
            Resolve<IEventBus>().Register<SupplierCreatedEventData>(created.Add);
            var person = AddPerson(("LegalIdentityName", "Acme SA"));
            // A register descriptive with code "PSP" makes the supplier take its code from the PSP
            // sequence setting.
            var psp = Add(new Descriptive { TenantId = TenantId, PartitionKey = "IdentificationType", Code = "PSP", Name = "Proveedor PSP", IsActive = true });

            // The first creation under PSP gives the code "00000001", eight digits, and moves the
            // PSP next-code setting to "2".
            var id = (await Call(s => s.CreateOrUpdateSupplier(SupplierInput(person, psp)))).Id.Value;
            var update = SupplierInput(person, psp);
            update.Id = id;
            update.ParentListCode = "L1";
            // Marks every dynamic form config of the tenant as in use, directly in the database,
            // before the update. Because of this the update ties the supplier to the Supplier
            // form: its id becomes FormID and ParentListCode "L1" lands in the form data.
            UsingDbContext(c => c.DynamicFormConfigs.Where(f => f.TenantId == TenantId).ExecuteUpdate(u => u.SetProperty(f => f.InUse, true)));
            await Call(s => s.CreateOrUpdateSupplier(update));

            // Include loads the branch links, which the next assertions need in order to read the
            // single SucursalId.
            var supplier = UsingDbContext(c => c.Suppliers.Include(x => x.Sucursales).Single());
            // Gathers the seeded ids the supplier must point to: the matrix configuration keyed by
            // the Supplier type's full name, the tenant's admin user and branch "001".
            var seeded = UsingDbContext(c => (Matrix: c.MatrixConfigurations.Single(m => m.ExternalKey == typeof(Supplier).FullName).Id, Admin: c.Users.Single(u => u.TenantId == TenantId && u.UserName == "admin").Id, Branch: c.Sucursales.Single(b => b.Code == "001").Id));
            Assert.Equal(("00000001", seeded.Matrix, seeded.Admin, seeded.Branch), (supplier.Codigo, supplier.MatrixConfigurationId, supplier.AssignedUserId, Assert.Single(supplier.Sucursales).SucursalId));
            Assert.Equal(("L1", UsingDbContext(c => c.DynamicFormConfigs.Single(f => f.TenantId == TenantId && f.EntityName == "Supplier").Id)), (supplier.DynamicFormData.GetStringValue("ParentListCode"), supplier.DynamicFormData.FormID));
            // Exactly one creation event is raised, carrying the new supplier id and the tenant.
            // The update does not raise a second one.
            Assert.Equal((id, TenantId), (Assert.Single(created).Supplier.Id, created[0].TenantId));
            Assert.Equal("2", (await Call(s => s.GetPeopleSettings())).SupplierPsp_NextCode_From_Sequential);
            var stored = UsingDbContext(c => c.Persons.Single(p => p.Id == person));
            // Creating the supplier flags its person as a supplier and copies RTN "20301" into the
            // person's TaxIdNumber answer.
            Assert.Equal((true, "20301"), (stored.IsSupplier, stored.DynamicFormData.GetStringValue("TaxIdNumber")));
            var dto = await Call(s => s.GetSupplier(new EntityDto<long>(id)));
            // The DTO returns the branch ids as strings, so the seeded branch id is compared
            // through ToString.
            Assert.Equal(("00000001", seeded.Branch.ToString(), true), (dto.Supplier.Codigo, Assert.Single(dto.SupplierSucursalId), dto.IsConvertibleIntoCustomer));

            // Deleting the supplier clears the person's supplier flag and soft-deletes the
            // supplier row.
            await Call(s => s.DeleteSupplier(new EntityDto<long>(id)));
            Assert.False(UsingDbContext(c => c.Persons.Single(p => p.Id == person)).IsSupplier);
            Assert.True(UsingDbContext(c => c.Suppliers.Single()).IsDeleted);
        }

        [Fact]
        public async Task The_due_diligence_of_a_supplier_is_listed_by_risk_level_shown_to_its_external_user_reported_and_its_negation_handed_out_as_a_pdf()
        {
            // Makes the settings, localization and dynamic-form repository of the test container
            // available through StaticContainer before the service calls that use them.
            StaticContainer.Forward(LocalIocManager, typeof(ISettingManager), typeof(ILocalizationManager), typeof(IRepository<DynamicFormConfig, long>));
            // RiskUserLevel "2" is the answer the RiskLevel filter matches, and PersonCode "P-2"
            // is what the list rows show.
            var person = AddPerson(("RiskUserLevel", "2"), ("PersonCode", "P-2"));
            var supplier = AddSupplier(person);
            // A requested, in-progress supplier process whose ProcessId is the supplier id.
            // GetSupplier and GetSupplierExternalFormData both return its id.
            var process = Add(new DueDilligenceProcess { TenantId = TenantId, ProcessType = DueDilligenceProcessType.Supplier, ProcessId = supplier, StartTime = DateTimeOffset.Now, State = DueDilligenceProcessState.Requested, Status = (int)DueDilligenceProcessStatus.InProggess });
            // The DENEGATION_DOCTYPE entry with code "NegationCopy" supplies "Negacion EBank",
            // which appears as PartNegation on the supplier screen.
            Add(new Descriptive { TenantId = TenantId, PartitionKey = "DENEGATION_DOCTYPE", Code = "NegationCopy", Name = "Negacion EBank", IsActive = true });
            // Gives the session user the ROL_EXTERNAL_SUPPLIER role. The first SaveChanges assigns
            // role.Id, which the user-role link needs before it can be added.
            UsingDbContext(c =>
            {
                var role = c.Roles.Add(new Role(TenantId, "ROL_EXTERNAL_SUPPLIER", "ROL_EXTERNAL_SUPPLIER")).Entity;
                c.SaveChanges();
                c.UserRoles.Add(new UserRole(TenantId, AbpSession.UserId.Value, role.Id));
                return c.SaveChanges();
            });

            var listInput = new SupplierDueDilligenceProcessListInput { PersonIdTenantId = TenantId, RiskLevel = 2, MaxResultCount = 10 };
            // With RiskLevel 2 the list holds exactly the seeded process, showing the person's
            // code and level.
            Assert.Equal(("P-2", 2), (Assert.Single((await Call(s => s.GetSupplierDueDilligenceProcessForList(listInput))).Items) is var row ? (row.PersonCode, row.PersonRiskLevel) : default));
            // Level 1 matches no person, so the same list comes back empty.
            listInput.RiskLevel = 1;
            Assert.Empty((await Call(s => s.GetSupplierDueDilligenceProcessForList(listInput))).Items);
            var dto = await Call(s => s.GetSupplier(new EntityDto<long>(supplier)));
            Assert.Equal((process, "Negacion EBank"), (dto.DueDilligenceProcessId, dto.DDPScreen.PartNegation));
            Assert.Equal(process, (await Call(s => s.GetSupplierExternalFormData(supplier))).Id);

            // The report must show this bank name and account number; they are checked later in
            // the PDF text.
            Add(new SupplierBankAccount { TenantId = TenantId, SupplierId = supplier, BankName = "Banco Uno", AccountNumber = "001-2" });
            // A second supplier, with its own person, is present while the report is built.
            AddSupplier(AddPerson());
            // A process id 100 above the seeded one matches no process, so the report is refused
            // with a user-friendly exception.
            await Assert.ThrowsAsync<UserFriendlyException>(() => Call(s => s.GetSupplierDueDilligenceReport(process + 100)));
            var report = await Call(s => s.GetSupplierDueDilligenceReport(process));
            // The report bytes are taken from the temp file cache by token and sent to the
            // document server under a unique name. A due-diligence record then points at that name
            // as its negation document.
            var pdf = Resolve<ITempFileCacheManager>().GetFile(report.FileToken);
            var fileName = $"negacion-{Guid.NewGuid():N}.pdf";
            await Resolve<IDocumentManagementServer>().SendFileAsync(new DMSFileSenderArgs { TenantId = TenantId, DmsDocumentTypeId = 1, FileName = fileName, Content = pdf, StoredFile = new MemberStoredFile { FileType = "application/pdf" } });
            var negation = Add(new SupplierDueDilligenceProcess { TenantId = TenantId, SubjectId = person, SubjectTenantId = TenantId, StateDocumentNegation = new SupplierDueDilligenceDocument { TenantId = TenantId, FileData = fileName } });

            // The document call hands out a new cache token. The bytes behind it must be the same
            // PDF, whose first page is decoded as Latin-1 to find the supplier name, bank and
            // account.
            var file = await Call(s => s.GetSupplierDueDilligenceDocument(negation));
            var bytes = Resolve<ITempFileCacheManager>().GetFile(file.FileToken);
            Assert.Equal((fileName, "application/pdf"), (file.FileName, file.FileType));
            Assert.All(new[] { "Acme SA", "Banco Uno", "001-2" }, t => Assert.Contains(t, Encoding.Latin1.GetString(new iTextSharp.text.pdf.PdfReader(bytes).GetPageContent(1))));
        }

        [Fact]
        public async Task Bank_accounts_and_documents_of_a_supplier_are_added_edited_listed_deleted_and_recovered()
        {
            // A person without a supplier, plus another supplier with its own account and
            // document, are seeded first, so the lists must filter by supplier to leave them out.
            AddPerson();
            var other = AddSupplier(AddPerson());
            Add(new SupplierBankAccount { TenantId = TenantId, SupplierId = other, AccountNumber = "777" });
            Add(new SupplierDocument { TenantId = TenantId, SupplierId = other, FileName = "otro.pdf" });
            var supplier = AddSupplier(AddPerson(("PersonCode", "P-9")));
            var bank = Add(new Descriptive { TenantId = TenantId, PartitionKey = "Bank", Code = "BN", Name = "Banco Nacion", IsActive = true });
            // The first account names its bank by BankId and the second by free text in BankName.
            // Both are stored under the supplier given in Id.
            await Call(s => s.CreateOrUpdateSupplierBankAccount(new SupplierBankAccountEditInput { Id = supplier, Account = new SupplierBankAccountDto { SupplierId = supplier, BankId = bank, AccountNumber = "001-2" } }));
            await Call(s => s.CreateOrUpdateSupplierBankAccount(new SupplierBankAccountEditInput { Id = supplier, Account = new SupplierBankAccountDto { SupplierId = supplier, BankName = "Banco Dos", AccountNumber = "009-9" } }));
            // The lowest id is the first account created, the one with BankId set.
            var first = UsingDbContext(c => c.SupplierBankAccounts.Where(a => a.SupplierId == supplier).Min(a => a.Id));
            var edit = await Call(s => s.GetSupplierBankAccountForEdit(new EntityDto<long>(first)));
            // The edit view resolves BankId to the descriptive's name "Banco Nacion".
            Assert.Equal("Banco Nacion", edit.Account.BankIdDescription);
            edit.Account.AccountNumber = "001-3";
            // Sending the edit DTO back updates that account in place, so the list still has two
            // accounts: "001-3" and "009-9".
            await Call(s => s.CreateOrUpdateSupplierBankAccount(edit));

            var listInput = new SupplierBankAccountListInput { SupplierId = supplier, SupplierIdTenantId = TenantId, MaxResultCount = 10 };
            Assert.Equal(new[] { "001-3", "009-9" }, (await Call(s => s.GetSupplierBankAccountsForList(listInput))).Items.Select(a => a.AccountNumber).OrderBy(n => n));
            // After the soft delete only "009-9" is listed; after recovery the total is back to 2.
            await Call(s => s.DeleteSupplierBankAccount(new EntityDto<long>(first)));
            Assert.Equal("009-9", Assert.Single((await Call(s => s.GetSupplierBankAccountsForList(listInput))).Items).AccountNumber);
            await Call(s => s.RecoverSupplierBankAccount(new EntityDto<long>(first)));
            Assert.Equal(2, (await Call(s => s.GetSupplierBankAccountsForList(listInput))).TotalCount);

            // Without an Id the call creates the document. It is then read back from the context
            // to get its id.
            await Call(s => s.CreateOrUpdateSupplierDocument(new SupplierDocumentEditInput { Document = new SupplierDocument { SupplierId = supplier, FileName = "ruc.pdf", FileToken = "t1", FileType = "application/pdf" } }));
            var document = UsingDbContext(c => c.SupplierDocuments.Single(d => d.SupplierId == supplier));
            document.Comment = "vigente";
            // With the document's Id set, the call updates the existing row, adding the comment
            // "vigente".
            await Call(s => s.CreateOrUpdateSupplierDocument(new SupplierDocumentEditInput { Id = document.Id, Document = document }));
            Assert.Equal(("vigente", "ruc.pdf"), (await Call(s => s.GetSupplierDocumentForEdit(new EntityDto<long>(document.Id)))) is var edited ? (edited.Comment, edited.File.FileName) : default);
            Assert.Equal("t1", (await Call(s => s.GetSupplierDocumentFileDto(new EntityDto<long>(document.Id)))).FileToken);
            // The input carries the tenant under two separate property names, and both are set.
            var documents = new SupplierDocumentListInput { SupplierId = supplier, SupplierIdTenantId = TenantId, SupplierIpTenanatId = TenantId, MaxResultCount = 10 };
            var listed = Assert.Single((await Call(s => s.GetSupplierDocumentsForList(documents))).Items);
            // With no document type given, the listed name is "Generico". The dynamic form values
            // come from the supplier's person, so PersonCode reads "P-9".
            Assert.Equal(("Generico", "P-9"), (listed.DocumentName, listed.valueInDynamicForm.GetStringValue("PersonCode")));
            await Call(s => s.DeleteSupplierDocument(new EntityDto<long>(document.Id)));
            Assert.Empty((await Call(s => s.GetSupplierDocumentsForList(documents))).Items);
            await Call(s => s.RecoverSupplierDocument(new EntityDto<long>(document.Id)));
            Assert.Single((await Call(s => s.GetSupplierDocumentsForList(documents))).Items);
        }

        [Fact]
        public async Task A_supplier_of_a_person_of_no_known_company_is_refused_and_one_of_another_tenant_is_not_deleted()
        {
            // CompanyId 999 matches no company of the tenant. Creating a supplier on this person
            // is refused, and no supplier row is stored.
            var person = Add(new Person { TenantId = TenantId, CompanyId = 999, PersonType = "1" });
            var register = Add(new Descriptive { TenantId = TenantId, PartitionKey = "IdentificationType", Code = "RUC", Name = "RUC", IsActive = true });
            await Assert.ThrowsAsync<UserFriendlyException>(() => Call(s => s.CreateOrUpdateSupplier(SupplierInput(person, register))));
            Assert.Equal(0, UsingDbContext(c => c.Suppliers.Count()));

            // A supplier in the next tenant. Both deleting it and adding a bank account to it must
            // throw, leaving the supplier undeleted and no account stored.
            var foreign = Add(new Supplier { TenantId = TenantId + 1, PersonId = person, PersonIdTenantId = TenantId });
            await Assert.ThrowsAnyAsync<Exception>(() => Call(s => s.DeleteSupplier(new EntityDto<long>(foreign))));
            await Assert.ThrowsAnyAsync<Exception>(() => Call(s => s.CreateOrUpdateSupplierBankAccount(new SupplierBankAccountEditInput { Id = foreign, Account = new SupplierBankAccountDto { SupplierId = foreign } })));
            Assert.False(UsingDbContext(c => c.Suppliers.Single(x => x.Id == foreign)).IsDeleted);
            Assert.Equal(0, UsingDbContext(c => c.SupplierBankAccounts.Count()));
        }
    }
}
