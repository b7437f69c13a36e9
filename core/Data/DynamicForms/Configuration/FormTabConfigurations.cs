using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;

namespace Peltafen.Compliance.Data.DynamicForms.Configuration
{
    /// <summary>
    /// The form configurations of a tenant as used now: of each entity's tab, its active version of the highest number.
    /// A null tenant is the tenant of the current unit of work.
    /// </summary>
    public static class FormTabConfigurations
    {
        public static async Task<List<DynamicFormConfig>> GetAllAsync(int? tenantId)
        {
            using (var repository = IocManager.Instance.ResolveAsDisposable<IRepository<DynamicFormConfig, long>>())
            using (var unitOfWorkManager = IocManager.Instance.ResolveAsDisposable<IUnitOfWorkManager>())
            using (var uow = unitOfWorkManager.Object.Begin())
            using (tenantId.HasValue ? unitOfWorkManager.Object.Current.SetTenantId(tenantId) : null)
            {
                var configs = (await repository.Object.GetAllListAsync(x => x.IsActive))
                    .GroupBy(x => new { x.EntityName, x.Name })
                    .Select(g => g.OrderByDescending(x => x.Version).First())
                    .ToList();
                await uow.CompleteAsync();
                return configs;
            }
        }
    }
}
