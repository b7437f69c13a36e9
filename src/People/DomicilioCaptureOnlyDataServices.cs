/*
 * Imports one address row at a time for a person already in the tenant. Upsert loads the person by
 * the row's id and rejects it when absent, deleted or from another tenant. It then finds the live
 * address with the same trimmed street name and number, or creates one. Finally it overwrites the
 * remaining fields, saves, and stamps the person's system modification time.
 */
using Abp.Dependency;
using Peltafen.Compliance.Data;
using System.Linq;

namespace Peltafen.Compliance.People
{
    public partial class DomicilioCaptureOnlyDataServices : DataServices, ITransientDependency
    {
        public DomicilioCaptureOnlyDataServices()
        {
            // Sets the source that L() reads for the Yes/No labels compared during import.
            LocalizationSourceName = ComplianceConsts.ApplicationName;
        }

        /// <summary>
        /// Stores the row as the address of the person at that street and number, a new one or the one there.
        /// </summary>
        public override void Upsert(int? tenantId, long? userId, IDataModel model, string executionId, string data)
        {
            // The cast throws for any other model type. tenantId must have a value for the
            // new-address path.
            var row = (DomicilioImportRow)model;
            var api = GetSqlServerApi(tenantId);
            using (api.DbContext)
            {
                // ToLong(...).Value throws when the row's PersonId yields no number, before the
                // person check runs.
                var person = api.GetPerson(PeopleImport.ToLong(row.PersonId).Value);
                // The tenant and deletion checks turn a foreign or removed person into a
                // user-facing error instead of a write.
                if (person == null || person.TenantId != tenantId || person.IsDeleted)
                {
                    throw new Abp.UI.UserFriendlyException($"No person of id {row.PersonId}");
                }

                var street = PeopleImport.Trimmed(row.PrimaryStreetName);
                var number = PeopleImport.Trimmed(row.PrimaryStreetNumber);
                // Street name and number, together with the person, form the match key. Changing
                // either in the source creates a second address instead of updating the first.
                var domicilio = api.DbContext.Domicilios.FirstOrDefault(d => d.TenantId == tenantId && d.PersonId == person.Id && !d.IsDeleted
                                                                            && d.PrimaryStreetName == street && d.PrimaryStreetNumber == number);
                if (domicilio == null)
                {
                    // Street name and number are set only on creation, because they are what an
                    // existing address was matched by.
                    domicilio = new Domicilio { TenantId = tenantId.Value, PersonId = person.Id, PersonTenantId = person.TenantId, PrimaryStreetName = street, PrimaryStreetNumber = number, CreatorUserId = userId, CreationTime = Abp.Timing.Clock.Now };
                    api.DbContext.Domicilios.Add(domicilio);
                }
                else
                {
                    domicilio.LastModifierUserId = userId;
                    domicilio.LastModificationTime = Abp.Timing.Clock.Now;
                }

                // These assignments have no fallback, unlike the person import, so each value the
                // row yields, including a null, replaces the stored one.
                domicilio.EmpresaId = PeopleImport.ToInt(row.CommonsEmpresaId);
                domicilio.PaisId = PeopleImport.ToLong(row.CommonsPaisId);
                domicilio.ProvinciaId = PeopleImport.ToLong(row.CommonsProvinciaId);
                domicilio.City = PeopleImport.Trimmed(row.City);
                domicilio.Country = PeopleImport.Trimmed(row.Country);
                domicilio.District = PeopleImport.Trimmed(row.District);
                domicilio.Province = PeopleImport.Trimmed(row.Province);
                domicilio.PostalCode = PeopleImport.Trimmed(row.PostalCode);
                // True only when the value maps to 1, the position of Yes in the list passed.
                domicilio.IsSecondaryDomicile = PeopleImport.ToOption(row.IsSecondaryDomicile, L("No"), L("Yes")) == 1;
                api.DbContext.SaveChanges();
                // Stamped after the save, so the recorded time follows the stored changes.
                api.SetPersonSystemLastModificationTime(person.Id, Abp.Timing.Clock.Now);
            }
        }
    }
}
