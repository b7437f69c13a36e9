/*
 * Exercises ICorporateStructureApplicationService against seeded people, descriptives and
 * identification types in the session tenant. A structure is looked up by person and form number,
 * so a second save with the same pair updates the existing row. A structure is listed only while
 * an active, complete study points at it. Person lookup combines an identification type, a number
 * and a Nop, and is refused once the session has no user.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.Authorization;
using Abp.UI;
using Peltafen.Compliance.Commons;
using Peltafen.Compliance.People;
using Peltafen.Compliance.People.Structures;
using Xunit;

namespace Peltafen.Compliance.Tests.People
{
    public class CorporateStructureTests : ComplianceTestBase
    {
        private readonly ICorporateStructureApplicationService _service;
        private readonly int _tenantId;

        public CorporateStructureTests()
        {
            _service = Resolve<ICorporateStructureApplicationService>();
            _tenantId = AbpSession.TenantId.Value;
        }

        /// <summary>
        /// Saves one entity in its own context and returns the id the database assigned to it.
        /// </summary>
        private long Add<T>(T entity) where T : Abp.Domain.Entities.Entity<long>
        {
            return UsingDbContext(c =>
            {
                c.Add(entity);
                c.SaveChanges();
                return entity.Id;
            });
        }

        [Fact]
        public async Task A_structure_is_kept_by_its_form_listed_once_studied_complete_and_deleted()
        {
            // Seeds the Sexo descriptive with Sign OTHER; the last test shows the edit form fails
            // without such a row.
            Add(new Descriptive { TenantId = _tenantId, PartitionKey = DescriptiveTypeNameKeys.Sexo, Code = "O", Name = "Otro", Sign = "OTHER" });
            Add(new Descriptive { TenantId = _tenantId, PartitionKey = DescriptiveTypeNameKeys.EstadoCivil, Code = "S", Name = "Soltero" });
            var otherType = Add(new IdentificationType { TenantId = _tenantId, Name = "Otro", TipoDocumentoIdentidadSunat = "-" });
            var company = Add(new Person { TenantId = _tenantId, TipoPersonaId = 2, DocumentNumber = "20100" });

            await _service.CreateOrUpdateCorporateStructure(new CorporateStructureEditInput { PersonId = company, FormularioId = 7, Name = "Ana", TypeLevel1 = TypeLevels.Person });
            // Same PersonId and FormularioId as the first save, so this call updates that row. The
            // Single below holds only because of that.
            await _service.CreateOrUpdateCorporateStructure(new CorporateStructureEditInput
            {
                PersonId = company, FormularioId = 7, Name = "Ana María", ParticipationPercentage = 50,
                DocumentsLevel1 = { new CorporateStructureDocumentDto { IndividualId = 1, IdentificationNumber = "27" } }
            });
            var id = UsingDbContext(c => c.CorporateStructure.Single().Id);

            var edit = await _service.GetCorporateStructureForEdit(new EntityDto<long>(id));
            // Besides the saved fields, the edit data carries the id of the identification type
            // named Otro and the tenant's marital statuses.
            Assert.Equal(("Ana María", "27", otherType, "Soltero"), (edit.CorporateStructureEditInput.Name, edit.CorporateStructureEditInput.DocumentsLevel1.Single().IdentificationNumber,
                edit.OtherThirdPartyIdentificationTypeId, edit.MaritalStatuses.Single().Name));
            // Saved but not yet under study, so the list stays empty.
            Assert.Empty(await _service.GetCorporateStructureForList(company));
            // An active, complete study record is what makes the structure appear in the list.
            Add(new CorporateStructureUnderStudy { CorporateStructureId = id, Active = true, CompleteStructure = true });
            Assert.Equal(50m, Assert.Single(await _service.GetCorporateStructureForList(company)).ParticipationPercentage);
            await _service.DeleteCorporateStructure(new EntityDto<long>(id));
            Assert.Empty(await _service.GetCorporateStructureForList(company));
        }

        [Fact]
        public async Task A_person_is_found_by_type_and_number_with_the_nop_its_type_carries()
        {
            var person = Add(new Person { TenantId = _tenantId, TipoDocumentoIdentidadId = 5, DocumentNumber = "123-0007", IsCustomer = true });

            // Worked case: number "123" with Nop 7 is expected to match the stored "123-0007"; Nop
            // 8 below does not.
            var found = await _service.FindPersonByIdentification(new FindPersonInput { IdentificationTypeId = 5, IdentificationTypeIdentificationNumber = "123", Nop = 7 });
            // IsOldClient follows the person's IsCustomer flag, and "Default" is expected as the
            // session tenant's name.
            Assert.Equal((true, person, "Default", true), (found.Found, found.PersonId, found.TenantName, found.IsOldClient));
            Assert.False((await _service.FindPersonByIdentification(new FindPersonInput { IdentificationTypeId = 5, IdentificationTypeIdentificationNumber = "123", Nop = 8 })).Found);
            Assert.Equal(person, (await _service.GetRelatedPersonMembership(person)).RelatedPersonId);
            // An id with no person behind it throws ArgumentException.
            await Assert.ThrowsAsync<ArgumentException>(() => _service.GetRelatedPersonMembership(person + 1));

            AbpSession.UserId = null;
            // Without a user, the lookup is refused even when the tenant id is given explicitly.
            await Assert.ThrowsAsync<AbpAuthorizationException>(() => _service.FindPersonByIdentification(new FindPersonInput { IdentificationTypeId = 5, IdentificationTypeIdentificationNumber = "123", Nop = 7, TenantId = _tenantId }));
            await Assert.ThrowsAsync<AbpAuthorizationException>(() => _service.GetRelatedPersonMembership(person));
        }

        [Fact]
        public async Task The_form_is_refused_without_the_gender_of_a_third_party_of_another_kind()
        {
            // No descriptives are seeded in this test, so the form request for id 0 is expected to
            // be refused.
            await Assert.ThrowsAsync<UserFriendlyException>(() => _service.GetCorporateStructureForEdit(new EntityDto<long>(0)));
        }
    }
}
