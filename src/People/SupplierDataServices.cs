/*
 * Imports one supplier row at a time. The person named by the row's identification type name and
 * number is found or added and flagged as a supplier. That person is then paired with one live
 * supplier record, created or updated from the row's fields. Both saves run on one tenant database
 * context, and the person's system modification time is stamped last.
 */
using Abp.Authorization;
using Abp.Dependency;
using Abp.MultiTenancy;
using Peltafen.Compliance.Authorization;
using Peltafen.Compliance.Data;
using System.Linq;
using Peltafen.Compliance.Data.DynamicForms;
using Microsoft.AspNetCore.Http;

namespace Peltafen.Compliance.People
{
    [MultiTenancySide(MultiTenancySides.Tenant)]
    public partial class SupplierDataServices : DataServices, ITransientDependency
    {        
        public SupplierDataServices()
        {
        }

        /// <summary>
        /// Stores the row as the supplier of the person of its identification (made a supplier, and added to the
        /// register when it is not there).
        /// </summary>
        public override void Upsert(int? tenantId, long? userId, IDataModel model, string executionId, string data)
        {
            // The cast throws for any other model type, and tenantId must have a value.
            var row = (SupplierImportRow)model;
            var api = GetSqlServerApi(tenantId);
            using (api.DbContext)
            {
                var empresaId = PeopleImport.ToInt(row.CommonsEmpresaId);
                // The type is resolved from its name, matching the enum of names that
                // SupplierRepositoryServices offers. IdentificationNumber must not be null,
                // because Trim is called on it.
                var person = PeopleImport.FindOrAddPerson(api, tenantId.Value, userId, PeopleImport.IdentificationTypeId(api, tenantId.Value, row.IdentificationType),
                    row.IdentificationNumber.Trim(), empresaId);
                person.IsSupplier = true;
                // Saving here gives a just-added person its database id before the supplier lookup
                // filters on person.Id.
                api.DbContext.SaveChanges();

                // Soft-deleted suppliers are ignored, so a person whose supplier record was
                // deleted gets a new one.
                var supplier = api.DbContext.Suppliers.FirstOrDefault(s => s.TenantId == tenantId && s.PersonId == person.Id && !s.IsDeleted);
                if (supplier == null)
                {
                    supplier = new Suppliers.Supplier { TenantId = tenantId.Value, PersonId = person.Id, PersonIdTenantId = tenantId, CreatorUserId = userId, CreationTime = Abp.Timing.Clock.Now };
                    api.DbContext.Suppliers.Add(supplier);
                }
                else
                {
                    supplier.LastModifierUserId = userId;
                    supplier.LastModificationTime = Abp.Timing.Clock.Now;
                }

                // These assignments have no fallback, so each value the row yields replaces the
                // stored one.
                supplier.EmpresaId = empresaId;
                supplier.SucursalId = PeopleImport.ToInt(row.CommonsSucursalId);
                supplier.BusinessName = PeopleImport.Trimmed(row.BusinessName);
                // SupplierName copies the trimmed business name on every import.
                supplier.SupplierName = supplier.BusinessName;
                supplier.BusinessCommercialTradeName = PeopleImport.Trimmed(row.BusinessCommercialTradeName);
                supplier.Nationality = PeopleImport.Trimmed(row.Nationality);
                api.DbContext.SaveChanges();
                // Stamped after the save, so the recorded time follows the stored changes.
                api.SetPersonSystemLastModificationTime(person.Id, Abp.Timing.Clock.Now);
            }
        }
        
    }
}
