/*
 * Turns recurring subscription payments off and on; neither call takes arguments.
 */
using System.Threading.Tasks;
using Abp.Application.Services;

namespace Peltafen.Compliance.MultiTenancy
{
    public interface ISubscriptionAppService : IApplicationService
    {
        Task DisableRecurringPayments();

        Task EnableRecurringPayments();
    }
}
