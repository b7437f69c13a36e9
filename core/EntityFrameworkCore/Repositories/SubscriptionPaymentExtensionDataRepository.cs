/*
 * A plain long-keyed repository for SubscriptionPaymentExtensionData on ComplianceDbContext. All
 * of its behaviour comes from the base class.
 */
using Abp.EntityFrameworkCore;
using Peltafen.Compliance.MultiTenancy.Payments;

namespace Peltafen.Compliance.EntityFrameworkCore.Repositories
{
    public class SubscriptionPaymentExtensionDataRepository : ComplianceRepositoryBase<SubscriptionPaymentExtensionData, long>, ISubscriptionPaymentExtensionDataRepository
    {
        public SubscriptionPaymentExtensionDataRepository(IDbContextProvider<ComplianceDbContext> dbContextProvider) : base(dbContextProvider)
        {
        }
    }
}
