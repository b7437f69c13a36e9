/*
 * Imports one person row. The person of the given identification type id, number and company is
 * found or added. Each field the row supplies replaces the stored one, and a missing field leaves
 * it as it is. The change is then saved and the person's system modification time stamped.
 */
using Abp.Authorization;
using Abp.Dependency;
using Abp.MultiTenancy;
using Peltafen.Compliance.Authorization;
using Peltafen.Compliance.Data;
using Microsoft.AspNetCore.Http;
using Peltafen.Compliance.Commons;

namespace Peltafen.Compliance.People
{
    [MultiTenancySide(MultiTenancySides.Tenant)]
    public partial class PersonDataServices : DataServices, ITransientDependency
    {
        public PersonDataServices()
        {
        }

        /// <summary>
        /// Stores the row as the person of its identification in the company, a new one or the one found.
        /// </summary>
        public override void Upsert(int? tenantId, long? userId, IDataModel model, string executionId, string data)
        {
            // The cast throws for any other model type.
            var row = (PersonImportRow)model;
            var api = GetSqlServerApi(tenantId);
            using (api.DbContext)
            {
                // tenantId and the type id must have values, and IdentificationNumber must not be
                // null, because Trim is called on it.
                var person = PeopleImport.FindOrAddPerson(api, tenantId.Value, userId, PeopleImport.ToLong(row.IdentificationTypeId).Value,
                    row.IdentificationNumber.Trim(), PeopleImport.ToInt(row.CommonsEmpresaId));
                // Each ?? keeps the stored value when the row yields null, so a row carrying only
                // an email changes only Email.
                person.SucursalId = PeopleImport.ToLong(row.CommonsSucursalId) ?? person.SucursalId;
                person.LastNames = PeopleImport.Trimmed(row.Surname) ?? person.LastNames;
                person.FirstNames = PeopleImport.Trimmed(row.Name) ?? person.FirstNames;
                person.FechaNacimiento = PeopleImport.ToDate(row.FechaNacimiento) ?? person.FechaNacimiento;
                person.ExternalCustomerNo = PeopleImport.Trimmed(row.ExternalCustomerNo) ?? person.ExternalCustomerNo;
                person.Nationality = PeopleImport.Trimmed(row.Nationality) ?? person.Nationality;
                person.Email = PeopleImport.Trimmed(row.Email) ?? person.Email;
                person.Phone = PeopleImport.Trimmed(row.Phone) ?? person.Phone;
                // One save covers a newly added person and the field updates together.
                api.DbContext.SaveChanges();
                api.SetPersonSystemLastModificationTime(person.Id, Abp.Timing.Clock.Now);
            }
        }

    }
}
