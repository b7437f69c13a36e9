using Microsoft.EntityFrameworkCore;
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
        public virtual DbSet<Person> Persons { get; set; }

        public virtual DbSet<Customer> Customers { get; set; }

        public virtual DbSet<Supplier> Suppliers { get; set; }

        public virtual DbSet<Domicilio> Domicilios { get; set; }

        public virtual DbSet<PersonActividad> PersonActividades { get; set; }

        public virtual DbSet<CorporateStructure> CorporateStructure { get; set; }

        public virtual DbSet<CorporateStructureUnderStudy> CorporateStructureUnderStudys { get; set; }

        public virtual DbSet<DueDilligenceProcess> DueDilligenceProcesses { get; set; }

        public virtual DbSet<DueDilligenceProcessStep> DueDilligenceProcessSteps { get; set; }

        public virtual DbSet<SupplierBankAccount> SupplierBankAccounts { get; set; }

        public virtual DbSet<SupplierDocument> SupplierDocuments { get; set; }

        public virtual DbSet<SupplierDueDilligenceProcess> SupplierDueDilligenceProcesses { get; set; }

        public virtual DbSet<MatrixConfiguration> MatrixConfigurations { get; set; }
    }
}
