using Abp.Dependency;

namespace Peltafen.Compliance.Agent
{
    /// <summary>
    /// The container the agent jobs resolve their services from by hand.
    /// </summary>
    public static class IocResolver
    {
        public static IIocManager Instance => IocManager.Instance;
    }
}
