using System.Linq;
using System.Threading.Tasks;
using Abp.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.MultiTenancy.Payments;

namespace Peltafen.Compliance.EntityFrameworkCore.Repositories
{
    public class SubscriptionPaymentRepository : ComplianceRepositoryBase<SubscriptionPayment, long>, ISubscriptionPaymentRepository
    {
        public SubscriptionPaymentRepository(IDbContextProvider<ComplianceDbContext> dbContextProvider) : base(dbContextProvider)
        {
        }

        public async Task<SubscriptionPayment> GetLastCompletedPaymentOrDefaultAsync(int tenantId, SubscriptionPaymentGatewayType? gateway, bool? isRecurring)
        {
            return await GetAll()
                .Where(p => p.TenantId == tenantId && p.Status == SubscriptionPaymentStatus.Completed)
                .Where(p => gateway == null || p.Gateway == gateway)
                .Where(p => isRecurring == null || p.IsRecurring == isRecurring)
                .OrderByDescending(p => p.Id)
                .FirstOrDefaultAsync();
        }
    }
}
