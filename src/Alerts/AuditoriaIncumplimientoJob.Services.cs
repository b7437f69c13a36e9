/*
 * Adapts the base job's logger and unit of work manager to the names the job uses. It also exposes
 * IocManager.Instance as an IServiceProvider, creating a new adapter on every access.
 */
using System;
using Abp.Dependency;
using Abp.Domain.Uow;
using Castle.Core.Logging;

namespace Peltafen.Compliance.Alerts
{
    public partial class AuditoriaIncumplimientoJob
    {
        private IServiceProvider _hangfireIoCContainer => new IocServiceProvider();

        private ILogger logger => Logger;

        private IUnitOfWorkManager _unitOfWorkManager => UnitOfWorkManager;

        private class IocServiceProvider : IServiceProvider
        {
            public object GetService(Type serviceType)
            {
                return IocManager.Instance.Resolve(serviceType);
            }
        }
    }
}
