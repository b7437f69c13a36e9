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

            var organizationUnits = context.CreatePermission(AppPermissions.Pages_Administration_OrganizationUnits, L("OrganizationUnits"));
            organizationUnits.CreateChildPermission(AppPermissions.Pages_Administration_OrganizationUnits_ManageOrganizationTree, L("ManagingOrganizationTree"));
            organizationUnits.CreateChildPermission(AppPermissions.Pages_Administration_OrganizationUnits_ManageMembers, L("ManagingMembers"));
            organizationUnits.CreateChildPermission(AppPermissions.Pages_Administration_OrganizationUnits_ManageRoles, L("ManagingRoles"));

            var webhooks = context.CreatePermission(AppPermissions.Pages_Administration_WebhookSubscription, L("WebhookSubscriptions"));
            webhooks.CreateChildPermission(AppPermissions.Pages_Administration_Webhook_ListSendAttempts, L("ListSendAttempts"));
            webhooks.CreateChildPermission(AppPermissions.Pages_Administration_Webhook_ResendWebhook, L("ResendWebhook"));
        }

        private static ILocalizableString L(string name)
        {
            return new LocalizableString(name, ComplianceConsts.LocalizationSourceName);
        }
    }
}
