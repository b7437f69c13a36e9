/*
 * Gives the subscription service a private alias for its inherited unit of work manager.
 */
using Abp.Domain.Uow;

namespace Peltafen.Compliance.MultiTenancy
{
    public partial class SubscriptionAppService
    {
        private IUnitOfWorkManager _unitOfWorkManager => UnitOfWorkManager;
    }
}
