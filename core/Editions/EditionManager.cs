using System;
using System.Threading.Tasks;
using Abp.Application.Editions;
using Abp.Domain.Repositories;
using Abp.Runtime.Session;
using Peltafen.Compliance.MultiTenancy;
using Peltafen.Compliance.MultiTenancy.Payments;

namespace Peltafen.Compliance.Editions
{
    public class EditionManager : AbpEditionManager
    {
        public const string DefaultEditionName = "Standard";

        public EditionManager(IRepository<Edition> editionRepository) : base(editionRepository)
        {
        }

        public IAbpSession AbpSession { get; set; } = NullAbpSession.Instance;

        public IRepository<Tenant> TenantRepository { get; set; }

        /// <summary>
        /// The edition's monthly price times the months of the period; for an upgrade, less what the caller's current edition
        /// costs for the same period, never below 0; a period that is none of the defined ones counts as a month. Editions carry no price per user, so the user and director counts add nothing.
        /// </summary>
        public virtual async Task<decimal> CalculateUpgradePriceAsync(SubscribableEdition edition, int additionalWorkUserCount, SubscriptionPaymentPeriodType periodType, bool isUpgrade, int? directorsCount)
        {
            var price = GetPrice(edition, periodType);
            if (!isUpgrade || AbpSession.TenantId == null)
            {
                return price;
            }

            var tenant = await TenantRepository.GetAsync(AbpSession.TenantId.Value);
            var currentEdition = tenant.EditionId.HasValue ? await FindByIdAsync(tenant.EditionId.Value) as SubscribableEdition : null;
            return Math.Max(0, price - GetPrice(currentEdition, periodType));
        }

        private static decimal GetPrice(SubscribableEdition edition, SubscriptionPaymentPeriodType periodType)
        {
            return (edition?.MonthlyPrice ?? 0) * (Enum.IsDefined(periodType) ? (int)periodType : 1);
        }
    }
}
