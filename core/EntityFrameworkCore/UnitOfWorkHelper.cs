using Abp.Domain.Uow;
using Microsoft.EntityFrameworkCore;

namespace Peltafen.Compliance.EntityFrameworkCore
{
    public static class UnitOfWorkHelper
    {
        /// <summary>
        /// Turns the tenant filters of the current unit of work, which the context's queries follow, on for a
        /// multi-tenant read or off for a read across tenants.
        /// </summary>
        public static void SetTenantsFilters(DbContext db, bool multiTenancy, IUnitOfWorkManager unitOfWorkManager)
        {
            var filters = new[] { AbpDataFilters.MayHaveTenant, AbpDataFilters.MustHaveTenant };
            if (multiTenancy)
            {
                unitOfWorkManager.Current.EnableFilter(filters);
            }
            else
            {
                unitOfWorkManager.Current.DisableFilter(filters);
            }
        }
    }
}
