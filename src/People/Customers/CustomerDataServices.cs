/*
 * Imports one customer row at a time. The person named by the row's identification type and number
 * is found or added and flagged as a customer. That person is then paired with one live customer
 * record, which is created or updated from the row's fields. Both saves run on one tenant database
 * context, which is disposed when Upsert returns. The person's system modification time is stamped
 * last.
 */
using Abp.Dependency;
using Abp.MultiTenancy;
using Peltafen.Compliance.Data;
using System.Linq;

namespace Peltafen.Compliance.People.Customers
{
    [MultiTenancySide(MultiTenancySides.Tenant)]
    public partial class CustomerDataServices : DataServices, ITransientDependency
    {
        /// <summary>
        /// Sets the source that L() reads for the client-type and Yes/No option labels compared
        /// during import.
        /// </summary>
        public CustomerDataServices()
        {
            LocalizationSourceName = ComplianceConsts.ApplicationName;
        }

        /// <summary>
        /// Stores the row as the customer of the person of its identification (made a customer, and added to the
        /// register when it is not there).
        /// </summary>
        public override void Upsert(int? tenantId, long? userId, IDataModel model, string executionId, string data)
        {
            // The cast throws for any other model type. tenantId must have a value, because the
            // .Value calls below throw on null.
            var row = (CustomerImportRow)model;
            var api = GetSqlServerApi(tenantId);
            using (api.DbContext)
            {
                var empresaId = PeopleImport.ToInt(row.CommonsEmpresaId);
                // The type is resolved from the row's type name, not from an id. This matches the
                // IdentificationType enum column of names offered by CustomerRepositoryServices.
                // IdentificationNumber must not be null, because Trim is called on it.
                var person = PeopleImport.FindOrAddPerson(api, tenantId.Value, userId, PeopleImport.IdentificationTypeId(api, tenantId.Value, row.IdentificationType),
                    row.IdentificationNumber.Trim(), empresaId);
                person.IsCustomer = true;
                // Saving here gives a just-added person its database id before the customer lookup
                // filters on person.Id.
                api.DbContext.SaveChanges();

                // Soft-deleted customers are ignored, so a person whose customer record was
                // deleted gets a new one rather than the old one back.
                var customer = api.DbContext.Customers.FirstOrDefault(c => c.TenantId == tenantId && c.PersonId == person.Id && !c.IsDeleted);
                if (customer == null)
                {
                    customer = new Customer { TenantId = tenantId.Value, PersonId = person.Id, PersonIdTenantId = tenantId, CreatorUserId = userId, CreationTime = Abp.Timing.Clock.Now };
                    api.DbContext.Customers.Add(customer);
                }
                else
                {
                    customer.LastModifierUserId = userId;
                    customer.LastModificationTime = Abp.Timing.Clock.Now;
                }

                // These assignments have no fallback, so each value the row yields replaces the
                // stored one on every import.
                customer.EmpresaId = empresaId;
                customer.SucursalId = PeopleImport.ToInt(row.CommonsSucursalId);
                customer.BusinessName = PeopleImport.Trimmed(row.BusinessName);
                customer.BusinessCommercialTradeName = PeopleImport.Trimmed(row.BusinessCommercialTradeName);
                customer.Nationality = PeopleImport.Trimmed(row.Nationality);
                // Status holds the position of the matched option. The KYC document prints 0 as
                // Pending and any other value as Active. These untranslated names are the same
                // pair the Status column offers.
                customer.Status = PeopleImport.ToOption(row.Status, "Pending", "Active");
                // The client-type options are compared as localized labels, so the accepted text
                // follows the localization source.
                customer.ClientType = PeopleImport.ToOption(row.ClientType, L("ClientTypeUnicTime"), L("Permanent"));
                // True only when the value maps to 1, the position of Yes in the list passed.
                customer.CondominioFiscal = PeopleImport.ToOption(row.CondominioFiscal, L("No"), L("Yes")) == 1;
                api.DbContext.SaveChanges();
                // Stamped after the save, so the recorded time follows the stored changes.
                api.SetPersonSystemLastModificationTime(person.Id, Abp.Timing.Clock.Now);
            }
        }
    }
}
