/*
 * Result of registering a tenant: the new tenant's id and name, the admin user's identity, and
 * flags for activation and whether email confirmation is still required.
 */
namespace Peltafen.Compliance.MultiTenancy.Dto
{
    public class RegisterTenantOutput
    {
        public int TenantId { get; set; }

        public string TenancyName { get; set; }

        public string NameAndSurname { get; set; }

        public string UserName { get; set; }

        public string EmailAddress { get; set; }

        public bool IsTenantActive { get; set; }

        public bool IsActive { get; set; }

        public bool IsEmailConfirmationRequired { get; set; }
    }
}
