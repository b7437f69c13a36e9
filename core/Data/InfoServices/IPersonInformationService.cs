using System.Linq;
using System.Threading.Tasks;
using Abp.Domain.Repositories;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.People;
using Peltafen.Compliance.People.Customers;
using Peltafen.Compliance.People.Suppliers;

namespace Peltafen.Compliance.Data.InfoServices
{
    /// <summary>
    /// Adds to a person's viewer what one side of the register knows of the person.
    /// </summary>
    public interface IPersonInformationService
    {
        Task AddPersonInformationAsync(PersonViewerDto viewer, Person person);
    }

    public class CustomerInformationService : IPersonInformationService
    {
        private readonly IRepository<Customer, long> _customerRepository;

        public CustomerInformationService(IRepository<Customer, long> customerRepository)
        {
            _customerRepository = customerRepository;
        }

        public async Task AddPersonInformationAsync(PersonViewerDto viewer, Person person)
        {
            viewer.IsCustomer = await _customerRepository.GetAll().AnyAsync(c => c.PersonId == person.Id && c.PersonIdTenantId == person.TenantId);
        }
    }

    public class SupplierInformationService : IPersonInformationService
    {
        private readonly IRepository<Supplier, long> _supplierRepository;

        public SupplierInformationService(IRepository<Supplier, long> supplierRepository)
        {
            _supplierRepository = supplierRepository;
        }

        public async Task AddPersonInformationAsync(PersonViewerDto viewer, Person person)
        {
            viewer.IsSupplier = await _supplierRepository.GetAll().AnyAsync(s => s.PersonId == person.Id && s.PersonIdTenantId == person.TenantId);
        }
    }

    /// <summary>
    /// What the register itself holds of the person: the name of its identification type.
    /// </summary>
    public class ExternalInformationService : IPersonInformationService
    {
        private readonly ComplianceDbContext _context;

        public ExternalInformationService(ComplianceDbContext context)
        {
            _context = context;
        }

        public async Task AddPersonInformationAsync(PersonViewerDto viewer, Person person)
        {
            viewer.IdentificationName = await _context.IdentificationType
                .Where(t => t.Id == person.TipoDocumentoIdentidadId)
                .Select(t => t.Name)
                .FirstOrDefaultAsync();
        }
    }
}
