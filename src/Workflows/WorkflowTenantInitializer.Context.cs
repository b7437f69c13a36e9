/*
 * Holds WorkflowTenantInitializer's injected unit of work manager and DbContext provider.
 * _dbContext calls the provider on every read rather than caching a context, so each use gets
 * whatever context the provider returns at that moment.
 */
using Abp.Domain.Uow;
using Abp.EntityFrameworkCore;
using Peltafen.Compliance.EntityFrameworkCore;

namespace Peltafen.Compliance.Workflows
{
    public partial class WorkflowTenantInitializer
    {
        private readonly IUnitOfWorkManager _unitOfWorkManager;
        private readonly IDbContextProvider<ComplianceDbContext> _dbContextProvider;

        public WorkflowTenantInitializer(IUnitOfWorkManager unitOfWorkManager, IDbContextProvider<ComplianceDbContext> dbContextProvider)
        {
            _unitOfWorkManager = unitOfWorkManager;
            _dbContextProvider = dbContextProvider;
        }

        private ComplianceDbContext _dbContext => _dbContextProvider.GetDbContext();
    }
}
