/*
 * Carries what a new tenant or tenant template needs. Model validation rejects input that lacks
 * the tenancy name, display name, admin password or admin email.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Peltafen.Compliance.Url;

namespace Peltafen.Compliance.MultiTenancy.Dto
{
    public class CreateTenantTemplateInput
    {
        [Required]
        public string TenancyName { get; set; }

        [Required]
        public string Name { get; set; }

        [Required]
        public string AdminPassword { get; set; }

        [Required]
        public string AdminEmailAddress { get; set; }

        public bool IsActive { get; set; }

        public int? EditionId { get; set; }

        public bool ShouldChangePasswordOnNextLogin { get; set; }

        public bool SendActivationEmail { get; set; }

        public DateTime? SubscriptionEndDateUtc { get; set; }

        public bool IsInTrialPeriod { get; set; }

        /// <summary>
        /// Null leaves the tenant database creation method unchosen.
        /// </summary>
        public TenantDbCreationMethod? CreateTenantDb { get; set; }

        /// <summary>
        /// A service reference carried on the input rather than a value from the client.
        /// </summary>
        public IAppUrlService AppUrlService { get; set; }
    }
}
