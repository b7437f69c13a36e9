/*
 * Manages subscription payments for the current tenant: pricing an edition change, recording and
 * cancelling pending payments, listing history, and applying a completed payment to the tenant.
 * Prices come from EditionManager through GetPaymentAmountAsync, and CreatePayment stores them as
 * SubscriptionPayment rows that later calls look up by id. After a gateway reports back, a Succeed
 * method compares AmountPaid with TotalAmountDue. It then either updates the tenant's subscription
 * through TenantManager or marks the payment as waiting for approval. Edition switches that cost
 * nothing bypass payments and rewrite the tenant's subscription directly.
 */
using Abp.Application.Services.Dto;
using Abp.Authorization;
using Abp.Runtime.Session;
using Abp.Timing;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Linq.Extensions;
using Peltafen.Compliance.Authorization;
using Peltafen.Compliance.Editions;
using Peltafen.Compliance.MultiTenancy.Dto;
using Peltafen.Compliance.MultiTenancy.Payments.Dto;
using Abp.UI;
using Peltafen.Compliance.Extensions;

namespace Peltafen.Compliance.MultiTenancy.Payments
{
    public class PaymentAppService : ComplianceAppServiceBase, IPaymentAppService
    {
        /// <summary>
        /// Number of days back that GetLastCompletedPayment searches for a paid payment.
        /// </summary>
        private const int ExpireDayCount = 3;

        private readonly ISubscriptionPaymentRepository _subscriptionPaymentRepository;
        private readonly EditionManager _editionManager;
        private readonly IPaymentGatewayStore _paymentGatewayStore;
        private readonly TenantManager _tenantManager;

        public PaymentAppService(
            ISubscriptionPaymentRepository subscriptionPaymentRepository,
            EditionManager editionManager,
            IPaymentGatewayStore paymentGatewayStore,
            TenantManager tenantManager
            )
        {
            _subscriptionPaymentRepository = subscriptionPaymentRepository;
            _editionManager = editionManager;
            _paymentGatewayStore = paymentGatewayStore;
            _tenantManager = tenantManager;
        }

        [AbpAuthorize(AppPermissions.Pages_Administration_Tenant_SubscriptionManagement)]
        public async Task<PaymentInfoDto> GetPaymentInfo(PaymentInfoInput input)
        {
            var tenant = await _tenantManager.GetByIdAsync(AbpSession.GetTenantId());
            var edition = await _editionManager.FindByIdAsync(input.UpgradeEditionId);

            // The cast requires the edition to be a SubscribableEdition, and any other Edition
            // type throws InvalidCastException.
            var upgradeEdition = (SubscribableEdition)edition;

            var subscriptionPaymentInfo = new PaymentInfoDto
            {
                Edition = upgradeEdition,
                AdditionalPrice =
                    await GetPaymentAmountAsync(tenant, input.AdditionalWorkUserCount, upgradeEdition, input.PeriodType,
                        input.EditionPaymentType, input.DirectorsCount)
            };

            return subscriptionPaymentInfo;
        }


        /// <summary>
        /// Prices the requested edition for the current tenant and inserts a new
        /// SubscriptionPayment. The returned generated id is the paymentId that ConfirmPayment and
        /// the Succeed methods later take. Buyer info is stored as a JSON string.
        /// </summary>
        public async Task<long> CreatePayment(CreatePaymentDto input)
        {
            var edition = (SubscribableEdition)(await _editionManager.FindByIdAsync(input.UpgradeEditionId));

            var amount = await GetPaymentAmountAsync(
                await _tenantManager.GetByIdAsync(AbpSession.GetTenantId()),
                input.DirectorsCount,
                edition,
                input.PeriodType,
                input.EditionPaymentType,
                input.DirectorsCount);

            return await _subscriptionPaymentRepository.InsertAndGetIdAsync(new SubscriptionPayment
            {
                Amount = amount,
                EditionId = edition.Id,
                PaymentPeriodType = input.PeriodType,
                EditionPaymentType = input.EditionPaymentType,
                Gateway = input.Gateway,
                BuyerInfo = JsonConvert.SerializeObject(input.BuyerInfo)
            });
        }

        public async Task CancelPayment(CancelPaymentDto input)
        {
            var subscriptionPayment = await _subscriptionPaymentRepository.GetAsync(input.PaymentId);
            // No status is checked, so a paid payment is deleted as readily as a pending one,
            // while an unknown id makes GetAsync throw.
            await _subscriptionPaymentRepository.DeleteAsync(subscriptionPayment);
        }


        [AbpAuthorize(AppPermissions.Pages_Administration_Tenant_SubscriptionManagement)]
        public async Task<PagedResultDto<SubscriptionPaymentListDto>> GetPaymentHistory(GetPaymentHistoryInput input)
        {
            // The total is counted on the same query before PageBy takes the requested slice, so
            // the count covers every page. Newest payments come first.
            var query = _subscriptionPaymentRepository.GetAll()
                .Where(sp => sp.TenantId == AbpSession.TenantId)
                .OrderByDescending(sp => sp.CreationTime);

            var paymentCount = await query.CountAsync();

            var paymentList = await query
                .PageBy(input)
                .ToListAsync();

            return new PagedResultDto<SubscriptionPaymentListDto>(
                paymentCount,
                ObjectMapper.Map<List<SubscriptionPaymentListDto>>(paymentList)
            );
        }

        public List<PaymentGatewayModel> GetActiveGateways(GetActiveGatewaysInput input)
        {
            // A null IsRecurring or IsInTestMode means no filter on that property. For example,
            // IsRecurring true with IsInTestMode null keeps every active gateway that supports
            // recurring payments, in test or live mode.
            return _paymentGatewayStore.GetAll()
                .Where(gateway => gateway.IsActive
                                  && (input.IsRecurring == null ||
                                      input.IsRecurring == gateway.SupportsRecurringPayments)
                                  && (input.IsInTestMode == null || input.IsInTestMode == gateway.TestMode))
                .ToList();
        }

        public async Task<SubscriptionPaymentDto> GetPaymentAsync(long paymentId)
        {
            var subscriptionPayment = await _subscriptionPaymentRepository.GetAsync(paymentId);
            return ObjectMapper.Map<SubscriptionPaymentDto>(subscriptionPayment);
        }

        public async Task<SubscriptionPaymentDto> GetLastCompletedPayment()
        {
            // Only payments created within the last ExpireDayCount days qualify. With 3, a payment
            // that was paid four days ago is not returned.
            return ObjectMapper.Map<SubscriptionPaymentDto>(await _subscriptionPaymentRepository
                .GetAll()
                .Where(sp => sp.CreationTime >= Clock.Now.AddDays(-ExpireDayCount) &&
                             sp.TenantId == AbpSession.TenantId &&
                             sp.Status == SubscriptionPaymentStatus.Paid)
                .OrderByDescending(sp => sp.CreationTime)
                .FirstOrDefaultAsync());
        }

        public async Task BuyNowSucceed(long paymentId)
        {
            var subscriptionPayment =
                await _subscriptionPaymentRepository.GetAsync(paymentId);

            // A full payment renews the subscription, and the period type's numeric value is used
            // as a month count. A period whose value is 1 therefore sets the end date one month
            // from now in UTC. A partial payment leaves the tenant untouched and waits for
            // approval.
            if (subscriptionPayment.AmountPaid >= subscriptionPayment.TotalAmountDue)
            {
                await _tenantManager.UpdateTenantAsync(subscriptionPayment.TenantId, true, true, subscriptionPayment.PaymentPeriodType.ToEnum<SubscriptionPaymentPeriodType>(), DateTime.UtcNow.AddMonths((int?)subscriptionPayment.PaymentPeriodType ?? 0), null);
                subscriptionPayment.SetAsCommiting();
            }
            else
            {
                subscriptionPayment.SetAsWaitingForApproval();
            }
        }

        public async Task NewRegistrationSucceed(long paymentId)
        {
            var subscriptionPayment =
                await _subscriptionPaymentRepository.GetAsync(paymentId);
            // The payment moves to waiting-for-approval and then to committing, in that order,
            // with no amount check.
            subscriptionPayment.SetAsWaitingForApproval();
            subscriptionPayment.SetAsCommiting();
        }


        public async Task UpgradeSucceed(long paymentId)
        {
            var subscriptionPayment =
                await _subscriptionPaymentRepository.GetAsync(paymentId);
            if (subscriptionPayment.AmountPaid >= subscriptionPayment.TotalAmountDue)
            {
                // The new period is measured as a duration from now, so a period value of 1 in a
                // 31-day month gives 31 days. It is compared with the span the repository returns
                // for the tenant. When the new period is not longer, the upgrade is handled as an
                // extension and the method ends.
                TimeSpan timeSpan = DateTime.UtcNow.AddMonths((int)subscriptionPayment.PaymentPeriodType) - DateTime.UtcNow;

                if (timeSpan <= await _subscriptionPaymentRepository.GetPaymentTimeSpanAsync(subscriptionPayment.TenantId))
                {
                    await ExtendSucceed(paymentId);
                    return;
                }

                // Takes the latest earlier payment that has no OrgAmount yet, moves its Amount
                // into OrgAmount and zeroes Amount. Because the filter requires an empty
                // OrgAmount, no payment is moved this way twice.
                var hangresliPayment = await _subscriptionPaymentRepository.GetAll().Where(x => x.Id < paymentId && !x.OrgAmount.HasValue).OrderByDescending(x => x.Id).FirstOrDefaultAsync();
                if (hangresliPayment != null)
                {
                    hangresliPayment.OrgAmount = hangresliPayment.Amount;
                    hangresliPayment.Amount = 0;
                    await _subscriptionPaymentRepository.UpdateAsync(hangresliPayment);
                }

                // The Tenant built here only carries the new settings for UpdateTenantAsync.
                // Random GUIDs fill its constructor arguments, and the paying tenant's id goes
                // into Name and TenancyName. The edition and end date come from the tenant's
                // waiting upgrade payment as the repository reports it.
                var newTenant = new Tenant(Guid.NewGuid().ToString(), Guid.NewGuid().ToString());
                newTenant.Name = subscriptionPayment.TenantId.ToString();
                newTenant.TenancyName = subscriptionPayment.TenantId.ToString();
                // The upgrade path sets IsUpgradePaymentWaiting true, while the free-edition paths
                // below set it false.
                newTenant.IsUpgradePaymentWaiting = true;
                newTenant.EditionId = await _subscriptionPaymentRepository.GetWaitingUpgradePaymentEditionId(subscriptionPayment.TenantId);
                newTenant.SubscriptionEndDateUtc = Clock.Now.AddMonths(await _subscriptionPaymentRepository.GetWaitingUpgradePaymentEditionPeriod(subscriptionPayment.TenantId));
                newTenant.SubscriptionPeriodType = subscriptionPayment.PaymentPeriodType.ToEnum<SubscriptionPaymentPeriodType>();

                await _tenantManager.UpdateTenantAsync(subscriptionPayment.TenantId, false, newTenant);
            }
            else
            {
                subscriptionPayment.SetAsWaitingForApproval();
            }
        }

        public async Task ExtendSucceed(long paymentId)
        {
            var subscriptionPayment =
                await _subscriptionPaymentRepository.GetAsync(paymentId);
            if (subscriptionPayment.AmountPaid >= subscriptionPayment.TotalAmountDue)
            {
                // This renews the subscription the same way as BuyNowSucceed, but on full payment
                // it leaves the payment's status unchanged.
                await _tenantManager.UpdateTenantAsync(subscriptionPayment.TenantId, true, true, subscriptionPayment.PaymentPeriodType.ToEnum<SubscriptionPaymentPeriodType>(), DateTime.UtcNow.AddMonths((int?)subscriptionPayment.PaymentPeriodType ?? 0), null);
            }
            else
            {
                subscriptionPayment.SetAsWaitingForApproval();
            }
        }

        public async Task PaymentFailed(long paymentId)
        {
            var subscriptionPayment = await _subscriptionPaymentRepository.GetAsync(paymentId);
            subscriptionPayment.SetAsFailed();
        }

        public async Task SwitchBetweenFreeEditions(int upgradeEditionId)
        {
            var tenant = await _tenantManager.GetByIdAsync(AbpSession.GetTenantId());
            var upgradeEdition = await _subscriptionPaymentRepository.GetEditionByIdAsync(upgradeEditionId);
            var paymentPeriodType = tenant.SubscriptionPeriodType.ToEnum<SubscriptionPaymentPeriodType>();

            // Both checks run before any tenant change, so a missing edition or a tenant without
            // an end date leaves the tenant as it was.
            if (upgradeEdition == null)
            {
                throw new UserFriendlyException("No such an edition found with id: " + upgradeEditionId);
            }

            if (tenant.SubscriptionEndDateUtc == null)
            {
                throw new UserFriendlyException("Tenant does not have a subscription!");
            }

            var newTenant = new Tenant(Guid.NewGuid().ToString(), Guid.NewGuid().ToString())
            {
                Name = tenant.Id.ToString(),
                TenancyName = tenant.Id.ToString(),
                IsUpgradePaymentWaiting = false,
                EditionId = upgradeEdition.Id,
                SubscriptionEndDateUtc = tenant.SubscriptionEndDateUtc,
                SubscriptionPeriodType = paymentPeriodType
            };

            await _tenantManager.UpdateTenantAsync(AbpSession.TenantId.Value, false, newTenant);
        }

        public async Task UpgradeSubscriptionCostsLessThenMinAmount(int editionId)
        {
            var tenantId = AbpSession.GetTenantId();

            var tenant = await _tenantManager.GetByIdAsync(tenantId);
            var upgradeEdition = await _subscriptionPaymentRepository.GetEditionByIdAsync(editionId);
            // Prices the edition with zero extra users and zero directors as a NewRegistration,
            // and only an edition priced at exactly zero may continue.
            var payment = await GetPaymentInfo(new PaymentInfoInput
            {
                UpgradeEditionId = editionId,
                AdditionalWorkUserCount = 0,
                DirectorsCount = 0,
                PeriodType = tenant.SubscriptionPeriodType.ToEnum<SubscriptionPaymentPeriodType>(),
                EditionPaymentType = EditionPaymentType.NewRegistration
            });
                
            if (payment.AdditionalPrice != 0)
            {
                throw new UserFriendlyException("You can't use this payment option");
            }

            var paymentPeriodType = tenant.SubscriptionPeriodType.ToEnum<SubscriptionPaymentPeriodType>();
            // An edition without WaitingDayAfterExpire restarts the subscription from now for one
            // period, so a period value of 1 gives one month from now. Otherwise the tenant's
            // current end date is pushed out by that many days, which needs the tenant to already
            // have an end date.
            var newTenant = new Tenant(Guid.NewGuid().ToString(), Guid.NewGuid().ToString())
            {
                Name = tenant.Id.ToString(),
                TenancyName = tenant.Id.ToString(),
                SubscriptionEndDateUtc = upgradeEdition.WaitingDayAfterExpire == null ? DateTime.UtcNow.AddMonths((int)paymentPeriodType) : ((DateTime)tenant.SubscriptionEndDateUtc).AddDays((double)upgradeEdition.WaitingDayAfterExpire),
                IsUpgradePaymentWaiting = false,
                EditionId = upgradeEdition.Id,
                SubscriptionPeriodType = paymentPeriodType
            };

            await _tenantManager.UpdateTenantAsync(AbpSession.TenantId.Value, false, newTenant);
        }

        [AbpAuthorize(AppPermissions.Pages_Administration_Tenant_SubscriptionManagement)]
        public async Task<bool> HasAnyPayment()
        {
            var tenant = await TenantManager.GetByIdAsync(AbpSession.GetTenantId());

            if (tenant == null)
            {
                throw new Exception("tenant " + AbpSession.GetTenantId() + " does not exist");
            }

            // Only the tenant's most recent payment is examined. The result is true when that
            // payment used PayPal, Stripe or Iyzico, and false when there is no payment or it used
            // another gateway.
            var lastPayment = await _subscriptionPaymentRepository
                .GetAll()
                .OrderByDescending(t => t.CreationTime)
                .Where(t => t.TenantId == tenant.Id)
                .FirstOrDefaultAsync();

            return lastPayment is { Gateway: SubscriptionPaymentGatewayType.PayPal or SubscriptionPaymentGatewayType.Stripe or SubscriptionPaymentGatewayType.Iyzico };
        }

        /// <summary>
        /// Returns the edition manager's price, with the upgrade flag true only for Upgrade
        /// payments. A zero price comes back as zero, and callers such as
        /// UpgradeSubscriptionCostsLessThenMinAmount test the result against zero.
        /// </summary>
        private async Task<decimal> GetPaymentAmountAsync(Tenant tenant, int additionalWorkUserCount, SubscribableEdition edition, SubscriptionPaymentPeriodType paymentPeriodType, EditionPaymentType editionPaymentType, int? directorsCount)
        {
            var additionalUsersPrice = await _editionManager.CalculateUpgradePriceAsync(edition, additionalWorkUserCount, paymentPeriodType, editionPaymentType == EditionPaymentType.Upgrade, directorsCount);

            if (additionalUsersPrice != 0)
            {
                return additionalUsersPrice;
            }

            return 0;
        }
    }
}
