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
            context.CreatePermission("Pages.Administration.AuditLogs", L("AuditLogs"));

            var organizationUnits = context.CreatePermission(AppPermissions.Pages_Administration_OrganizationUnits, L("OrganizationUnits"));
            organizationUnits.CreateChildPermission(AppPermissions.Pages_Administration_OrganizationUnits_ManageOrganizationTree, L("ManagingOrganizationTree"));
            organizationUnits.CreateChildPermission(AppPermissions.Pages_Administration_OrganizationUnits_ManageMembers, L("ManagingMembers"));
            organizationUnits.CreateChildPermission(AppPermissions.Pages_Administration_OrganizationUnits_ManageRoles, L("ManagingRoles"));
        }

        private static ILocalizableString L(string name)
        {
            return new LocalizableString(name, ComplianceConsts.LocalizationSourceName);
        }
    }
}
