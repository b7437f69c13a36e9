/*
 * Finds a TaskStatus row by id with the MayHaveTenant filter switched off, whatever tenant the
 * current unit of work is set to.
 */
using System.Linq;
using Abp.Domain.Uow;
using Abp.EntityFrameworkCore;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.EntityFrameworkCore.Repositories;

namespace Peltafen.Compliance.Agent
{
    public partial class TaskStatusRepository
    {
        public TaskStatusRepository(IDbContextProvider<ComplianceDbContext> dbContextProvider) : base(dbContextProvider)
        {
        }

        /// <summary>
        /// The execution with this id, whichever tenant it belongs to.
        /// </summary>
        public virtual TaskStatus LoadById(string id)
        {
            // A unit of work must be active, since the filter is disabled on Current; Single
            // throws when no row has the id.
            using (UnitOfWorkManager.Current.DisableFilter(AbpDataFilters.MayHaveTenant))
            {
                return GetAll().Single(t => t.Id == id);
            }
        }
    }
}
