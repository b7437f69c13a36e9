/*
 * Typed rows of a people import, one class per kind of record (persons, customers, suppliers,
 * domiciles, activities and corporate structure members), each holding every column as the raw
 * string from the file. All of them derive from ImportRow, which adds the creation audit fields
 * and a reflection lookup. That lookup lets code read any column by its property name without
 * knowing the concrete row type. Nothing here converts or validates, so dates, ids and flags stay
 * text, and any parsing lies with whoever reads them.
 */
using System;
using Abp.Domain.Entities.Auditing;
using Peltafen.Compliance.Data;

namespace Peltafen.Compliance.People
{
    /// <summary>
    /// A row of an import into a people repository: its values as the file gives them, by column name.
    /// </summary>
    public abstract class ImportRow : IDataModel, ICreationAudited
    {
        /// <summary>
        /// These two audit values come with ICreationAudited and are not columns of the imported
        /// file.
        /// </summary>
        public long? CreatorUserId { get; set; }

        public DateTime CreationTime { get; set; }

        /// <summary>
        /// Looks up a public property on the runtime type by exact, case-sensitive name, so
        /// subclass columns are found through an ImportRow reference. A null name, or a name with
        /// no matching property, yields null rather than an exception. Example: on a
        /// PersonImportRow, GetValue("Surname") returns that string, GetValue("surname") returns
        /// null, and GetValue("CreationTime") returns the boxed DateTime.
        /// </summary>
        public object GetValue(string propertyName)
        {
            return propertyName == null ? null : GetType().GetProperty(propertyName)?.GetValue(this);
        }
    }

    public class PersonImportRow : ImportRow
    {
        public string CommonsEmpresaId { get; set; }

        public string CommonsSucursalId { get; set; }

        public string IdentificationTypeId { get; set; }

        public string IdentificationNumber { get; set; }

        public string Surname { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Kept as text like every other column, so its date format is whatever the file holds.
        /// </summary>
        public string FechaNacimiento { get; set; }

        public string ExternalCustomerNo { get; set; }

        public string Nationality { get; set; }

        public string Email { get; set; }

        public string Phone { get; set; }
    }

    /// <summary>
    /// A customer or supplier row: the person by the name of its identification type and its number.
    /// </summary>
    public class CustomerImportRow : ImportRow
    {
        public string IdentificationType { get; set; }

        public string IdentificationNumber { get; set; }

        public string BusinessName { get; set; }

        public string BusinessCommercialTradeName { get; set; }

        public string Nationality { get; set; }

        public string Status { get; set; }

        public string ClientType { get; set; }

        public string CommonsEmpresaId { get; set; }

        public string CommonsSucursalId { get; set; }

        public string CondominioFiscal { get; set; }
    }

    /// <summary>
    /// Has the same identification, name, nationality and company columns as CustomerImportRow, but
    /// not Status, ClientType or CondominioFiscal.
    /// </summary>
    public class SupplierImportRow : ImportRow
    {
        public string IdentificationType { get; set; }

        public string IdentificationNumber { get; set; }

        public string BusinessName { get; set; }

        public string BusinessCommercialTradeName { get; set; }

        public string Nationality { get; set; }

        public string CommonsEmpresaId { get; set; }

        public string CommonsSucursalId { get; set; }
    }

    public class DomicilioImportRow : ImportRow
    {
        public string PersonId { get; set; }

        public string CommonsEmpresaId { get; set; }

        public string CommonsPaisId { get; set; }

        public string CommonsProvinciaId { get; set; }

        public string City { get; set; }

        public string Country { get; set; }

        public string District { get; set; }

        public string Province { get; set; }

        public string PrimaryStreetName { get; set; }

        public string PrimaryStreetNumber { get; set; }

        public string PostalCode { get; set; }

        /// <summary>
        /// Held as a string like every column, so this class puts no limit on its values.
        /// </summary>
        public string IsSecondaryDomicile { get; set; }
    }

    public class PersonActividadImportRow : ImportRow
    {
        public string CommonsEmpresaId { get; set; }

        public string CommonsDescriptiveId { get; set; }

        /// <summary>
        /// Together with IdentificationNumber, this names the person by identification rather than
        /// by a database id, as PersonImportRow does.
        /// </summary>
        public string IdentificationTypeId { get; set; }

        public string IdentificationNumber { get; set; }

        public string CodigoActividad { get; set; }

        public string NombreActividad { get; set; }

        public string TipoActividad { get; set; }
    }

    /// <summary>
    /// A member (Name) of the corporate structure of the identified legal person, with its capacity.
    /// </summary>
    public class CorporateStructureImportRow : ImportRow
    {
        public string CommonsEmpresaId { get; set; }

        public string CommonsDescriptiveId { get; set; }

        public string IdentificationTypeId { get; set; }

        public string IdentificationNumber { get; set; }

        public string Name { get; set; }
    }
}
