using System.Linq;
using System.Threading.Tasks;
using Abp.Domain.Repositories;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.People;
using Peltafen.Compliance.People.Customers;
using Peltafen.Compliance.People.Suppliers;

namespace Peltafen.Compliance.Data.InfoServices
{
    /// <summary>
    /// Adds to a person's viewer what one side of the register knows of the person. The viewer asks all of them at
    /// once on the request's one context, so each reads to its end before it returns.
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

        public Task AddPersonInformationAsync(PersonViewerDto viewer, Person person)
        {
            viewer.IsCustomer = _customerRepository.GetAll().Any(c => c.PersonId == person.Id && c.PersonIdTenantId == person.TenantId);
            return Task.CompletedTask;
        }
    }

    public class SupplierInformationService : IPersonInformationService
    {
        private readonly IRepository<Supplier, long> _supplierRepository;

        public SupplierInformationService(IRepository<Supplier, long> supplierRepository)
        {
            _supplierRepository = supplierRepository;
        }

        public Task AddPersonInformationAsync(PersonViewerDto viewer, Person person)
        {
            viewer.IsSupplier = _supplierRepository.GetAll().Any(s => s.PersonId == person.Id && s.PersonIdTenantId == person.TenantId);
            return Task.CompletedTask;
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

        public Task AddPersonInformationAsync(PersonViewerDto viewer, Person person)
        {
            viewer.IdentificationName = _context.IdentificationType
                .Where(t => t.Id == person.TipoDocumentoIdentidadId)
                .Select(t => t.Name)
                .FirstOrDefault();
            return Task.CompletedTask;
        }
    }
}
