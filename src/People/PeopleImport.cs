using System;
using System.Globalization;
using System.Linq;
using Abp.Timing;
using Abp.UI;
using Peltafen.Compliance.Data.Query;

namespace Peltafen.Compliance.People
{
    /// <summary>
    /// How an imported row finds its person in the tenant's register, and its values read.
    /// </summary>
    internal static class PeopleImport
    {
        /// <summary>
        /// The person of the identification in the register of the company (or of its parent company); else a new
        /// person of that company. The register's person of no company has company 0, as its lookups take it.
        /// </summary>
        public static Person FindOrAddPerson(SqlServerApi api, int tenantId, long? userId, long identificationTypeId, string identificationNumber, int? empresaId)
        {
            var person = api.GetPerson(tenantId, identificationNumber, identificationTypeId, empresaId);
            if (person == null)
            {
                person = new Person
                {
                    TenantId = tenantId,
                    EmpresaId = empresaId ?? 0,
                    TipoDocumentoIdentidadId = identificationTypeId,
                    DocumentNumber = identificationNumber,
                    CreatorUserId = userId,
                    CreationTime = Clock.Now
                };
                api.DbContext.Persons.Add(person);
            }
            else
            {
                api.DbContext.Persons.Attach(person);
                person.LastModifierUserId = userId;
                person.LastModificationTime = Clock.Now;
            }

            return person;
        }

        public static Person GetPerson(SqlServerApi api, int tenantId, long identificationTypeId, string identificationNumber, int? empresaId)
        {
            return api.GetPerson(tenantId, identificationNumber, identificationTypeId, empresaId)
                ?? throw new UserFriendlyException($"No person of identification {identificationNumber}");
        }

        public static long IdentificationTypeId(SqlServerApi api, int tenantId, string name)
        {
            return api.DbContext.IdentificationType.Where(t => t.TenantId == tenantId && !t.IsDeleted && t.Name == name).Select(t => (long?)t.Id).FirstOrDefault()
                ?? throw new UserFriendlyException($"Unknown identification type {name}");
        }

        public static int? ToInt(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? null : int.Parse(value.Trim(), CultureInfo.InvariantCulture);
        }

        public static long? ToLong(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? null : long.Parse(value.Trim(), CultureInfo.InvariantCulture);
        }

        public static DateTime? ToDate(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? null : DateTime.Parse(value.Trim(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The position of the value among the options, or the value itself as a number.
        /// </summary>
        public static int ToOption(string value, params string[] options)
        {
            var index = Array.FindIndex(options, o => string.Equals(o, value?.Trim(), StringComparison.OrdinalIgnoreCase));
            return index >= 0 ? index : ToInt(value) ?? 0;
        }

        public static string Trimmed(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }
    }
}
