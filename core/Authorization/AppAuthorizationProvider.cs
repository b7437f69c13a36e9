/*
 * Defines the application's permission tree once at startup. SetPermissions registers each
 * permission name with a localizable display text and, where given, the multitenancy side on which
 * it may be granted. It nests children under the definition object returned for their parent, so
 * parents must be created before their children, and every name must be unique across the whole
 * context. The private L helper binds each display key to the application's localization source,
 * and the Parametrization branch is filled from the name list kept in AuthorizationCommons.
 */
using Abp.Authorization;
using Abp.Localization;
using Abp.MultiTenancy;

namespace Peltafen.Compliance.Authorization
{
    public class AppAuthorizationProvider : AuthorizationProvider
    {
        public override void SetPermissions(IPermissionDefinitionContext context)
        {
            // Permissions created without a multiTenancySides argument, like the audit-log one
            // below, keep ABP's default of both host and tenant sides, so they are offered to both
            // kinds of role.
            context.CreatePermission("Pages.Administration.Host.Maintenance", L("Maintenance"), multiTenancySides: MultiTenancySides.Host);
            context.CreatePermission("Pages.Administration.AuditLogs", L("AuditLogs"));

            // The returned definition is kept so the three management rights hang beneath it;
            // these children pass no side either, so they are available on both sides.
            var organizationUnits = context.CreatePermission(AppPermissions.Pages_Administration_OrganizationUnits, L("OrganizationUnits"));
            organizationUnits.CreateChildPermission(AppPermissions.Pages_Administration_OrganizationUnits_ManageOrganizationTree, L("ManagingOrganizationTree"));
            organizationUnits.CreateChildPermission(AppPermissions.Pages_Administration_OrganizationUnits_ManageMembers, L("ManagingMembers"));
            organizationUnits.CreateChildPermission(AppPermissions.Pages_Administration_OrganizationUnits_ManageRoles, L("ManagingRoles"));

            context.CreatePermission(AppPermissions.Pages_DemoUiComponents, L("DemoUiComponents"));

            // Dynamic properties form a three-level subtree: create, edit and delete sit under the
            // root, and the value, entity-property and entity-property-value branches each repeat
            // the same three actions under their own node.
            var dynamicProperties = context.CreatePermission(AppPermissions.Pages_Administration_DynamicProperties, L("DynamicProperties"));
            dynamicProperties.CreateChildPermission(AppPermissions.Pages_Administration_DynamicProperties_Create, L("Create"));
            dynamicProperties.CreateChildPermission(AppPermissions.Pages_Administration_DynamicProperties_Edit, L("Edit"));
            dynamicProperties.CreateChildPermission(AppPermissions.Pages_Administration_DynamicProperties_Delete, L("Delete"));
            var dynamicPropertyValues = dynamicProperties.CreateChildPermission(AppPermissions.Pages_Administration_DynamicPropertyValue, L("DynamicPropertyValues"));
            dynamicPropertyValues.CreateChildPermission(AppPermissions.Pages_Administration_DynamicPropertyValue_Create, L("Create"));
            dynamicPropertyValues.CreateChildPermission(AppPermissions.Pages_Administration_DynamicPropertyValue_Edit, L("Edit"));
            dynamicPropertyValues.CreateChildPermission(AppPermissions.Pages_Administration_DynamicPropertyValue_Delete, L("Delete"));
            // These entity-property names are written as literals rather than AppPermissions
            // constants, so code that checks them must use the identical strings.
            var dynamicEntityProperties = dynamicProperties.CreateChildPermission("Pages.Administration.DynamicEntityProperties", L("DynamicEntityProperties"));
            dynamicEntityProperties.CreateChildPermission("Pages.Administration.DynamicEntityProperties.Create", L("Create"));
            dynamicEntityProperties.CreateChildPermission("Pages.Administration.DynamicEntityProperties.Edit", L("Edit"));
            dynamicEntityProperties.CreateChildPermission("Pages.Administration.DynamicEntityProperties.Delete", L("Delete"));
            var dynamicEntityPropertyValues = dynamicProperties.CreateChildPermission("Pages.Administration.DynamicEntityPropertyValue", L("DynamicEntityPropertyValues"));
            dynamicEntityPropertyValues.CreateChildPermission("Pages.Administration.DynamicEntityPropertyValue.Create", L("Create"));
            dynamicEntityPropertyValues.CreateChildPermission("Pages.Administration.DynamicEntityPropertyValue.Edit", L("Edit"));
            dynamicEntityPropertyValues.CreateChildPermission("Pages.Administration.DynamicEntityPropertyValue.Delete", L("Delete"));
            var webhooks = context.CreatePermission(AppPermissions.Pages_Administration_WebhookSubscription, L("WebhookSubscriptions"));
            webhooks.CreateChildPermission(AppPermissions.Pages_Administration_Webhook_ListSendAttempts, L("ListSendAttempts"));
            webhooks.CreateChildPermission(AppPermissions.Pages_Administration_Webhook_ResendWebhook, L("ResendWebhook"));
            // Tenant management is host-only; each child repeats MultiTenancySides.Host
            // explicitly, because the child call's own default of both sides would otherwise
            // apply.
            var tenants = context.CreatePermission(AppPermissions.Pages_Tenants, L("Tenants"), multiTenancySides: MultiTenancySides.Host);
            tenants.CreateChildPermission(AppPermissions.Pages_Tenants_Create, L("CreatingNewTenant"), multiTenancySides: MultiTenancySides.Host);
            tenants.CreateChildPermission(AppPermissions.Pages_Tenants_Edit, L("EditingTenant"), multiTenancySides: MultiTenancySides.Host);
            tenants.CreateChildPermission(AppPermissions.Pages_Tenants_Delete, L("DeletingTenant"), multiTenancySides: MultiTenancySides.Host);
            tenants.CreateChildPermission(AppPermissions.Pages_Tenants_ChangeFeatures, L("ChangingFeatures"), multiTenancySides: MultiTenancySides.Host);
            // Host and tenant each get their own Dashboard and Settings permissions under
            // different names that share a display key; the side argument keeps each one from
            // being offered on the other side.
            context.CreatePermission(AppPermissions.Pages_Administration_Host_Dashboard, L("Dashboard"), multiTenancySides: MultiTenancySides.Host);
            context.CreatePermission(AppPermissions.Pages_Administration_Host_Settings, L("Settings"), multiTenancySides: MultiTenancySides.Host);
            context.CreatePermission(AppPermissions.Pages_Tenant_Dashboard, L("Dashboard"), multiTenancySides: MultiTenancySides.Tenant);
            context.CreatePermission(AppPermissions.Pages_Administration_Tenant_Settings, L("Settings"), multiTenancySides: MultiTenancySides.Tenant);
            context.CreatePermission(AppPermissions.Pages_Administration_Tenant_SubscriptionManagement, L("Subscription"), multiTenancySides: MultiTenancySides.Tenant);
            // Two permissions share the Parametrization display key: this one with no side
            // argument, and Commons.Parametrization below, which is tenant-only and parents the
            // generated entries.
            context.CreatePermission("Pages.Administration.Parametrization", L("Parametrization"));
            var commons = context.CreatePermission(AuthorizationCommons.Parametrization, L("Parametrization"), multiTenancySides: MultiTenancySides.Tenant);
            // One child per entry in AuthorizationCommons.Permissions.All, in array order; a name
            // such as Commons.Parametrization.Bank also serves as its own localization key, so the
            // source needs an entry under that full dotted name. A constant left out of All is
            // never defined.
            foreach (var name in AuthorizationCommons.Permissions.All)
            {
                commons.CreateChildPermission(name, L(name), multiTenancySides: MultiTenancySides.Tenant);
            }
            // Agent and Host.Maintenance each form a small parent-plus-one-child branch;
            // Host.Maintenance.DangerZone is host-only like its parent and is a different name
            // from Pages.Administration.Host.Maintenance registered at the top.
            var agent = context.CreatePermission("Agent.Permissions", L("Agent"), multiTenancySides: MultiTenancySides.Tenant);
            agent.CreateChildPermission("Agent.Permissions.TaskLog.Viewer", L("TaskLog"), multiTenancySides: MultiTenancySides.Tenant);
            var maintenance = context.CreatePermission("Host.Maintenance", L("Maintenance"), multiTenancySides: MultiTenancySides.Host);
            maintenance.CreateChildPermission("Host.Maintenance.DangerZone", L("DangerZone"), multiTenancySides: MultiTenancySides.Host);
            // GetPermissionOrNull lets this code extend a People.Permissions node another provider
            // may already have defined; calling CreatePermission again for an existing name raises
            // an error in ABP. The same pattern is used for Data below.
            var people = context.GetPermissionOrNull("People.Permissions") ?? context.CreatePermission("People.Permissions", L("People"), multiTenancySides: MultiTenancySides.Tenant);
            people.CreateChildPermission("People.Permissions.CorporateStrucure.Edit", L("CorporateStructure"), multiTenancySides: MultiTenancySides.Tenant);
            // The Edit, External, BankAccounts and Documents rights sit one level deeper than the
            // other People children, under People.Permissions.Suppliers.
            var suppliers = people.CreateChildPermission("People.Permissions.Suppliers", L("Suppliers"), multiTenancySides: MultiTenancySides.Tenant);
            suppliers.CreateChildPermission("People.Permissions.Suppliers.Edit", L("Edit"), multiTenancySides: MultiTenancySides.Tenant);
            suppliers.CreateChildPermission("People.Permissions.Suppliers.External", L("External"), multiTenancySides: MultiTenancySides.Tenant);
            suppliers.CreateChildPermission("People.Permissions.Suppliers.BankAccounts.Edit", L("BankAccounts"), multiTenancySides: MultiTenancySides.Tenant);
            suppliers.CreateChildPermission("People.Permissions.Suppliers.Documents.Edit", L("Documents"), multiTenancySides: MultiTenancySides.Tenant);
            people.CreateChildPermission("People.Permissions.Edit", L("Edit"), multiTenancySides: MultiTenancySides.Tenant);
            people.CreateChildPermission("People.Permissions.Customers.Edit", L("Customers"), multiTenancySides: MultiTenancySides.Tenant);
            people.CreateChildPermission("People.Permissions.Customers.Documents.Edit", L("CustomerDocuments"), multiTenancySides: MultiTenancySides.Tenant);
            // Kyc is likewise a node of its own with a single Edit child, while the other customer
            // rights are direct children of People.Permissions.
            var kyc = people.CreateChildPermission("People.Permissions.Customers.Kyc", L("Kyc"), multiTenancySides: MultiTenancySides.Tenant);
            kyc.CreateChildPermission("People.Permissions.Customers.Kyc.Edit", L("Edit"), multiTenancySides: MultiTenancySides.Tenant);
            people.CreateChildPermission("People.Permissions.Domicilios.Edit", L("Domicilios"), multiTenancySides: MultiTenancySides.Tenant);
            people.CreateChildPermission("People.Permissions.ManageIdentificationType", L("ManageIdentificationType"), multiTenancySides: MultiTenancySides.Tenant);
            people.CreateChildPermission("People.Permissions.PersonActividad.Edit", L("PersonActividad"), multiTenancySides: MultiTenancySides.Tenant);

            // Module roles are modelled as sibling permissions under the module node, each named
            // by an AppPermissions constant; PycModule repeats the same layout with two of them.
            var tftModule = context.CreatePermission(AppPermissions.TFTModule, L("TFTModule"), multiTenancySides: MultiTenancySides.Tenant);
            tftModule.CreateChildPermission(AppPermissions.TFTModule_Administrator, L("Administrator"), multiTenancySides: MultiTenancySides.Tenant);
            tftModule.CreateChildPermission(AppPermissions.TFTModule_DocumentEditor, L("DocumentEditor"), multiTenancySides: MultiTenancySides.Tenant);
            tftModule.CreateChildPermission(AppPermissions.TFTModule_DocumentValidator, L("DocumentValidator"), multiTenancySides: MultiTenancySides.Tenant);
            tftModule.CreateChildPermission(AppPermissions.TFTModule_DocumentPublisher, L("DocumentPublisher"), multiTenancySides: MultiTenancySides.Tenant);
            tftModule.CreateChildPermission(AppPermissions.TFTModule_Reader, L("Reader"), multiTenancySides: MultiTenancySides.Tenant);
            // Data.Capture and its Import child are added beneath whichever Data definition is
            // found or created here.
            var data = context.GetPermissionOrNull("Data") ?? context.CreatePermission("Data", L("Data"), multiTenancySides: MultiTenancySides.Tenant);
            var dataCapture = data.CreateChildPermission("Data.Capture", L("DataCapture"), multiTenancySides: MultiTenancySides.Tenant);
            dataCapture.CreateChildPermission("Data.Capture.Import", L("DataCaptureImport"), multiTenancySides: MultiTenancySides.Tenant);
            var pycModule = context.CreatePermission(AppPermissions.PycModule, L("PycModule"), multiTenancySides: MultiTenancySides.Tenant);
            pycModule.CreateChildPermission(AppPermissions.PycModule_Administrator, L("Administrator"), multiTenancySides: MultiTenancySides.Tenant);
            pycModule.CreateChildPermission(AppPermissions.PycModule_Reader, L("Reader"), multiTenancySides: MultiTenancySides.Tenant);
            // Data_Configuration is created at the root, not under the Data node.
            context.CreatePermission(AppPermissions.Data_Configuration, L("DataConfiguration"), multiTenancySides: MultiTenancySides.Tenant);
            context.CreatePermission("WorkflowsModule.Manage", L("WorkflowsModule"), multiTenancySides: MultiTenancySides.Tenant);
            // RiskMatrixModule and Alerts are tenant-only parents; their children carry the Manage
            // right and the two rule rights, contributor and approval.
            var riskMatrix = context.CreatePermission("RiskMatrixModule", L("RiskMatrix"), multiTenancySides: MultiTenancySides.Tenant);
            riskMatrix.CreateChildPermission("RiskMatrixModule.Manage", L("Manage"), multiTenancySides: MultiTenancySides.Tenant);
            var alerts = context.CreatePermission("Alerts", L("Alerts"), multiTenancySides: MultiTenancySides.Tenant);
            alerts.CreateChildPermission("Alerts.Rule.Contributor", L("RuleContributor"), multiTenancySides: MultiTenancySides.Tenant);
            alerts.CreateChildPermission("Alerts.Rule.Approval", L("RuleApproval"), multiTenancySides: MultiTenancySides.Tenant);
        }

        /// <summary>
        /// Returns a LocalizableString rather than text, so the display name is looked up in the
        /// application's source only when it is shown, in the current language.
        /// </summary>
        private static ILocalizableString L(string name)
        {
            return new LocalizableString(name, ComplianceConsts.LocalizationSourceName);
        }
    }
}
