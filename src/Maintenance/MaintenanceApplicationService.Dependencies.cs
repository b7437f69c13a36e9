/*
 * Adds a constructor that also takes the agent resource. It passes the history repository on to
 * the class's one-argument constructor, and an IoC resolver comes in by property injection.
 */
using Abp.Dependency;
using Abp.Domain.Repositories;
using Peltafen.Compliance.Agent;

namespace Peltafen.Compliance.Maintenance
{
    public partial class MaintenanceApplicationService
    {
        private readonly IRepository<MaintenanceHistory, long> _maintenanceHistoryRepository;
        private readonly ComplianceAgentResource _agentResource;

        public MaintenanceApplicationService(IRepository<MaintenanceHistory, long> maintenanceHistoryRepository, ComplianceAgentResource agentResource)
            : this(maintenanceHistoryRepository)
        {
            _agentResource = agentResource;
        }

        public IIocResolver IocResolver { get; set; }
    }
}
