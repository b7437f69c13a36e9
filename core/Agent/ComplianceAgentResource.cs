using System;
using System.Threading.Tasks;
using Abp.Dependency;

namespace Peltafen.Compliance.Agent
{
    /// <summary>
    /// The agent instances that run the background jobs. The jobs run inside this host, so the host's
    /// own instance is the one that suits.
    /// </summary>
    public class ComplianceAgentResource : ITransientDependency
    {
        public Task<string> FindMostSuitableComplianceAgentInstanceAsync()
        {
            return Task.FromResult(Environment.MachineName);
        }
    }
}
