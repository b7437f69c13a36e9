/*
 * Self-registration request for a new tenant and its admin account.
 */
using System.ComponentModel.DataAnnotations;
using Peltafen.Compliance.MultiTenancy.Payments;

namespace Peltafen.Compliance.MultiTenancy.Dto
{
    public class RegisterTenantInput
    {
        /// <summary>
        /// The four [Required] members fail data-annotation validation when missing;
        /// CaptchaResponse and EditionId may be left out.
        /// </summary>
        [Required]
        public string TenancyName { get; set; }

        [Required]
        public string Name { get; set; }

        [Required]
        public string AdminEmailAddress { get; set; }

        [Required]
        public string AdminPassword { get; set; }

        public string CaptchaResponse { get; set; }

        public int? EditionId { get; set; }

        /// <summary>
        /// Not nullable: when absent it holds the enum's zero value.
        /// </summary>
        public SubscriptionStartType SubscriptionStartType { get; set; }
    }
}
