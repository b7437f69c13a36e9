/*
 * Reads all active Descriptive rows in one query, sorted by table key and code, and shapes them
 * into DescriptiveGroupDto arrays in memory. The virtual method runs inside a unit of work through
 * its [UnitOfWork] attribute.
 */
using System.Linq;
using System.Threading.Tasks;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Abp.ObjectMapping;
using Microsoft.EntityFrameworkCore;

namespace Peltafen.Compliance.Commons
{
    /// <summary>
    /// The current tenant's descriptive tables: one group a partition key, with its active entries ordered by code.
    /// </summary>
    public class DescriptiveTablesProvider : ITransientDependency
    {
        private readonly IRepository<Descriptive, long> _descriptiveRepository;
        private readonly IObjectMapper _objectMapper;

        public DescriptiveTablesProvider(IRepository<Descriptive, long> descriptiveRepository, IObjectMapper objectMapper)
        {
            _descriptiveRepository = descriptiveRepository;
            _objectMapper = objectMapper;
        }

        [UnitOfWork]
        public virtual async Task<DescriptiveGroupDto[]> GetDescriptiveTablesDescriptorsAsync()
        {
            // Sorting happens in the database. Inactive rows are dropped here, so a table whose
            // entries are all inactive produces no group at all.
            var descriptives = await _descriptiveRepository.GetAll().Where(d => d.IsActive)
                .OrderBy(d => d.PartitionKey).ThenBy(d => d.Code).ToListAsync();
            // GroupBy keeps the first-seen order of keys and of the items under each key, so the
            // database sort carries through. Example: rows (Sexo,A),(Pais,B),(Pais,A) come back
            // sorted and become Pais[A,B] then Sexo[A]. The key is passed as both constructor
            // arguments, and no rows give an empty array.
            return descriptives.GroupBy(d => d.PartitionKey)
                .Select(g => new DescriptiveGroupDto(g.Key, g.Key) { Values = _objectMapper.Map<DescriptiveDto[]>(g.ToList()) })
                .ToArray();
        }
    }
}
