using Abp.EntityFrameworkCore;
using Peltafen.Compliance.MultiTenancy.Payments;

namespace Peltafen.Compliance.EntityFrameworkCore.Repositories
{
    public class SubscriptionPaymentRepository : ComplianceRepositoryBase<SubscriptionPayment, long>, ISubscriptionPaymentRepository
    {
        public SubscriptionPaymentRepository(IDbContextProvider<ComplianceDbContext> dbContextProvider) : base(dbContextProvider)
        {
        }
    }
}
