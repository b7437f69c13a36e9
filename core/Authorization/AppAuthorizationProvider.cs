using Abp.Authorization;
using Abp.Localization;
using Abp.MultiTenancy;

namespace Peltafen.Compliance.Authorization
{
    public class AppAuthorizationProvider : AuthorizationProvider
    {
        public override void SetPermissions(IPermissionDefinitionContext context)
        {
            context.CreatePermission("Pages.Administration.Host.Maintenance", L("Maintenance"), multiTenancySides: MultiTenancySides.Host);
        }

        private static ILocalizableString L(string name)
        {
            return new LocalizableString(name, ComplianceConsts.LocalizationSourceName);
        }
    }
}
