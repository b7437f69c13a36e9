// Part of the Abp.ZeroCore stand-in: runs a store's work with the unit of work's tenant set to the row's tenant.
using System;
using System.Threading.Tasks;
using Abp.Domain.Uow;

namespace Abp.Webhooks
{
    internal static class UnitOfWorkTenantExtensions
    {
        public static async Task<T> InTenantAsync<T>(this IUnitOfWorkManager unitOfWorkManager, int? tenantId, Func<Task<T>> action)
        {
            using (unitOfWorkManager.Current.SetTenantId(tenantId))
            {
                return await action();
            }
        }

        public static async Task SaveInTenantAsync(this IUnitOfWorkManager unitOfWorkManager, int? tenantId, Func<Task> action)
        {
            using (unitOfWorkManager.Current.SetTenantId(tenantId))
            {
                await action();
                await unitOfWorkManager.Current.SaveChangesAsync();
            }
        }
    }
}
