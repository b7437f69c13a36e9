/*
 * Gives job launchers a database context provider, set by constructor or property, and a Launch
 * helper. Launch wraps string parameters in JobArgs and enqueues the named job for a tenant and
 * user.
 */
using System.Collections.Generic;
using Abp.EntityFrameworkCore;
using Peltafen.Compliance.EntityFrameworkCore;

namespace Peltafen.Compliance.Agent
{
    public abstract partial class AgentJobLauncherBase
    {
        protected IDbContextProvider<ComplianceDbContext> _dbContextProvider;

        /// <summary>
        /// Leaves the provider null until the DbContextProvider property is set.
        /// </summary>
        protected AgentJobLauncherBase()
        {
        }

        protected AgentJobLauncherBase(IDbContextProvider<ComplianceDbContext> dbContextProvider)
        {
            _dbContextProvider = dbContextProvider;
        }

        public IDbContextProvider<ComplianceDbContext> DbContextProvider
        {
            get => _dbContextProvider;
            set => _dbContextProvider = value;
        }

        /// <summary>
        /// Enqueues the job named taskName for the tenant and user with these arguments.
        /// </summary>
        protected void Launch(int tenantId, long userId, string taskName, Dictionary<string, string> parameters)
        {
            BackgroundTaskManager.Enqueue(tenantId, userId, taskName, new JobArgs(parameters));
        }

        protected string Localize(string name)
        {
            return L(name);
        }
    }
}
