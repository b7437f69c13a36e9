using System;
using System.Threading.Tasks;
using Peltafen.Compliance.Url;

namespace Peltafen.Compliance.MultiTenancy
{
    public static class TenantManagerExtensions
    {
        /// <summary>
        /// The form the tenant services call. The tenant shares the host's database whatever
        /// createTenantDb says (the input carries no connection string for one of its own), and no
        /// activation mail is sent, so appUrlService, which would give its link, is not read.
        /// </summary>
        public static Task<int> CreateWithAdminUserAsync(
            this TenantManager tenantManager,
            string tenancyName,
            string name,
            string adminPassword,
            string adminEmailAddress,
            bool isActive,
            int? editionId,
            bool shouldChangePasswordOnNextLogin,
            bool sendActivationEmail,
            DateTime? subscriptionEndDate,
            bool isInTrialPeriod,
            TenantDbCreationMethod? createTenantDb,
            IAppUrlService appUrlService,
            int? templateId = null)
        {
            return tenantManager.CreateWithAdminUserAsync(tenancyName, name, adminPassword, adminEmailAddress, isActive, editionId,
                shouldChangePasswordOnNextLogin, sendActivationEmail, subscriptionEndDate, isInTrialPeriod, templateId);
        }
    }
}
