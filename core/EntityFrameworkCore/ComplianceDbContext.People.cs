/*
 * Adds the people entity sets to the context: Person, Customer and Supplier with Domicilios,
 * PersonActividades, sucursales, documents, due diligence processes, providers and histories. It
 * also covers corporate structures, matrix configurations, companies, document and MIME types,
 * external file storage, SubjectNotas, status changes and request histories. No model
 * configuration is given here.
 */
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.Commons;
using Peltafen.Compliance.Domain.Entities;
using Peltafen.Compliance.People;
using Peltafen.Compliance.People.Customers;
using Peltafen.Compliance.People.DueDilligence;
using Peltafen.Compliance.People.Structures;
using Peltafen.Compliance.People.Suppliers;
using Peltafen.Compliance.RiskMatrix.Parametrization;

namespace Peltafen.Compliance.EntityFrameworkCore
{
    public partial class ComplianceDbContext
    {
        /// <summary>
        /// Where no ToTable or attribute names a table, EF Core names it after its DbSet property,
        /// so renaming a property here can rename its table. Persons, Customers and Suppliers are
        /// separate sets, and the risk matrix part chooses among them by a matrix's target.
        /// </summary>
        public virtual DbSet<Person> Persons { get; set; }

        public virtual DbSet<Customer> Customers { get; set; }

        public virtual DbSet<Supplier> Suppliers { get; set; }

        public virtual DbSet<Domicilio> Domicilios { get; set; }

        public virtual DbSet<PersonActividad> PersonActividades { get; set; }

        /// <summary>
        /// The singular and plural forms of these property names are what code uses to reach the
        /// sets, whatever the entity names are.
        /// </summary>
        public virtual DbSet<CorporateStructure> CorporateStructure { get; set; }

        public virtual DbSet<CorporateStructureUnderStudy> CorporateStructureUnderStudys { get; set; }

        public virtual DbSet<DueDilligenceProcess> DueDilligenceProcesses { get; set; }

        public virtual DbSet<DueDilligenceProcessStep> DueDilligenceProcessSteps { get; set; }

        public virtual DbSet<SupplierBankAccount> SupplierBankAccounts { get; set; }

        public virtual DbSet<SupplierDocument> SupplierDocuments { get; set; }

        public virtual DbSet<SupplierDueDilligenceProcess> SupplierDueDilligenceProcesses { get; set; }

        /// <summary>
        /// The risk matrix part builds its matrix records from this set.
        /// </summary>
        public virtual DbSet<MatrixConfiguration> MatrixConfigurations { get; set; }

        public virtual DbSet<CustomerDocument> CustomerDocuments { get; set; }

        public virtual DbSet<CustomerKyc> CustomerKycs { get; set; }

        public virtual DbSet<CommentAndStatusCustomerKyc> CommentAndStatusCustomerKyc { get; set; }

        public virtual DbSet<CustomerIpPerson> CustomerIpPeople { get; set; }

        public virtual DbSet<CustomersSucursal> CustomersSucursales { get; set; }

        public virtual DbSet<DefinedDocument> DefinedDocuments { get; set; }

        public virtual DbSet<SuppliersSucursal> SuppliersSucursales { get; set; }

        public virtual DbSet<SupplierInTradeHistory> SupplierInTradeHistories { get; set; }

        public virtual DbSet<SupplierDueDilligenceDocument> SupplierDueDilligenceDocuments { get; set; }

        public virtual DbSet<DueDilligenceProvider> DueDilligenceProviders { get; set; }

        public virtual DbSet<NetworkHistory> NetworkHistories { get; set; }

        public virtual DbSet<Company> Companys { get; set; }

        public virtual DbSet<EntityIdTenantId> EntityIdTenantIds { get; set; }

        public virtual DbSet<DMSDocumentType> DMSDocumentTypes { get; set; }

        /// <summary>
        /// These MimeType rows are entities, separate from the string constants in
        /// FileDto.MimeTypes.
        /// </summary>
        public virtual DbSet<MimeType> MimeTypes { get; set; }

        public virtual DbSet<ExternalFileStorage> ExternalFileStorages { get; set; }

        public virtual DbSet<SubjectNotas> SubjectNotas { get; set; }

        public virtual DbSet<StatusChange> StatusChanges { get; set; }

        public virtual DbSet<UserRequestHistory> UserRequestHistories { get; set; }
    }
}
