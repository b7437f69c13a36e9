/*
 * Supplies the job's typed logger, cycle repository and connection string resolver through the
 * constructor and an IoC resolver by property. It also adds a helper that saves pending changes
 * only inside an active unit of work.
 */
using System.Threading.Tasks;
using Abp.Dependency;
using Abp.Domain.Uow;
using Microsoft.Extensions.Logging;
using Peltafen.Compliance.EntityFrameworkCore.Repositories;

namespace Peltafen.Compliance.Maintenance
{
    public partial class MaintenanceAsyncBackgroundJob
    {
        private readonly CycleRepository _cycleRepository;
        private readonly IConnectionStringResolver _connectionStringResolver;

        public MaintenanceAsyncBackgroundJob(ILogger<MaintenanceAsyncBackgroundJob> logger, CycleRepository cycleRepository, IConnectionStringResolver connectionStringResolver)
        {
            Logger = logger;
            _cycleRepository = cycleRepository;
            _connectionStringResolver = connectionStringResolver;
        }

        /// <summary>
        /// Hides the inherited Logger with the injected typed logger, so code in this class logs
        /// through it.
        /// </summary>
        private new ILogger Logger { get; }

        public IIocResolver IocResolver { get; set; }

        /// <summary>
        /// Saves the changes of the current unit of work, when there is one.
        /// </summary>
        private async Task ConditionalSaveChangesAsync(IUnitOfWorkManager unitOfWorkManager)
        {
            // Outside a unit of work there is nothing to flush, so the save is skipped instead of
            // failing on a null Current.
            if (unitOfWorkManager.Current != null)
            {
                await unitOfWorkManager.Current.SaveChangesAsync();
            }
        }
    }
}
