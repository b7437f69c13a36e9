// Stand-in for Abp.Zero.Common's organization unit manager: creates, renames, moves and deletes
// units, keeping each unit's dotted code (parent's code plus a five-digit sibling number) in step
// with its place in the tree.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Domain.Repositories;
using Abp.Domain.Services;
using Abp.Linq;

namespace Abp.Organizations
{
    public class OrganizationUnitManager : DomainService
    {
        private const int CodeUnitLength = 5;

        private readonly IRepository<OrganizationUnit, long> _organizationUnitRepository;

        public OrganizationUnitManager(IRepository<OrganizationUnit, long> organizationUnitRepository)
        {
            _organizationUnitRepository = organizationUnitRepository;
            AsyncQueryableExecuter = NullAsyncQueryableExecuter.Instance;
        }

        public IAsyncQueryableExecuter AsyncQueryableExecuter { get; set; }

        public virtual async Task CreateAsync(OrganizationUnit organizationUnit)
        {
            // No sibling display-name check is made here or in UpdateAsync and MoveAsync; ABP's
            // manager validates that before saving and throws a UserFriendlyException for a
            // duplicate name under the same parent.
            organizationUnit.Code = await GetNextChildCodeAsync(organizationUnit.ParentId);
            await _organizationUnitRepository.InsertAsync(organizationUnit);
        }

        public virtual Task UpdateAsync(OrganizationUnit organizationUnit)
        {
            return _organizationUnitRepository.UpdateAsync(organizationUnit);
        }

        public virtual async Task MoveAsync(long id, long? parentId)
        {
            var organizationUnit = await _organizationUnitRepository.GetAsync(id);
            if (organizationUnit.ParentId == parentId)
            {
                return;
            }

            var descendants = await FindDescendantsAsync(organizationUnit.Code);
            var oldCode = organizationUnit.Code;

            organizationUnit.Code = await GetNextChildCodeAsync(parentId);
            organizationUnit.ParentId = parentId;

            foreach (var descendant in descendants)
            {
                descendant.Code = organizationUnit.Code + descendant.Code.Substring(oldCode.Length);
            }
        }

        public virtual async Task DeleteAsync(long id)
        {
            var organizationUnit = await _organizationUnitRepository.GetAsync(id);
            foreach (var descendant in await FindDescendantsAsync(organizationUnit.Code))
            {
                await _organizationUnitRepository.DeleteAsync(descendant);
            }

            await _organizationUnitRepository.DeleteAsync(organizationUnit);
        }

        public virtual Task<OrganizationUnit> FindByIdAsync(long id)
        {
            return _organizationUnitRepository.FirstOrDefaultAsync(id);
        }

        public virtual Task<OrganizationUnit> GetOrganizationUnitById(long id)
        {
            return _organizationUnitRepository.GetAsync(id);
        }

        private Task<List<OrganizationUnit>> FindDescendantsAsync(string code)
        {
            return _organizationUnitRepository.GetAllListAsync(ou => ou.Code.StartsWith(code + "."));
        }

        private async Task<string> GetNextChildCodeAsync(long? parentId)
        {
            var lastSibling = await AsyncQueryableExecuter.FirstOrDefaultAsync(_organizationUnitRepository.GetAll()
                .Where(ou => ou.ParentId == parentId)
                .OrderByDescending(ou => ou.Code));

            if (lastSibling != null)
            {
                var lastDot = lastSibling.Code.LastIndexOf('.');
                var number = int.Parse(lastSibling.Code.Substring(lastDot + 1)) + 1;
                return lastSibling.Code.Substring(0, lastDot + 1) + number.ToString().PadLeft(CodeUnitLength, '0');
            }

            var first = 1.ToString().PadLeft(CodeUnitLength, '0');
            if (parentId == null)
            {
                return first;
            }

            var parent = await _organizationUnitRepository.GetAsync(parentId.Value);
            return parent.Code + "." + first;
        }
    }
}
