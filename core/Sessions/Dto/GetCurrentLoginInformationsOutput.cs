/*
 * The reply that describes the current session: the application, theme, tenant and user, plus the
 * impersonating tenant and user, which are kept separately from the real ones.
 */
namespace Peltafen.Compliance.Sessions.Dto
{
    public class GetCurrentLoginInformationsOutput
    {
        public ApplicationInfoDto Application { get; set; }

        public UiCustomizationSettingsDto Theme { get; set; }

        public TenantLoginInfoDto Tenant { get; set; }

        public TenantLoginInfoDto ImpersonatorTenant { get; set; }

        public UserLoginInfoDto User { get; set; }

        public UserLoginInfoDto ImpersonatorUser { get; set; }
    }
}
