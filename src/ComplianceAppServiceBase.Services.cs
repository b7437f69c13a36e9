using Abp.Dependency;

namespace Peltafen.Compliance
{
    public abstract partial class ComplianceAppServiceBase
    {
        public IIocResolver IocResolver { get; set; }

        /// <summary>
        /// A service of the container that this service does not hold.
        /// </summary>
        protected T GetService<T>()
        {
            return IocResolver.Resolve<T>();
        }
    }
}
