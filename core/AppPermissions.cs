/*
 * Permission name constants, so every use of a permission shares one spelling. Each identifier
 * equals its value with the dots replaced by underscores. For example, Pages_Tenants_Create is
 * "Pages.Tenants.Create". Values are dot-separated paths, and most extend a shorter name that is
 * also defined here, so they can be grouped as a tree. Renaming a value changes the permission
 * itself, not just the constant.
 */
namespace Peltafen.Compliance
{
    public static class AppPermissions
    {
        /// <summary>
        /// Organization unit entries: the base page, then managing the tree, the members and the
        /// roles, each named under the base.
        /// </summary>
        public const string Pages_Administration_OrganizationUnits = "Pages.Administration.OrganizationUnits";
        public const string Pages_Administration_OrganizationUnits_ManageOrganizationTree = "Pages.Administration.OrganizationUnits.ManageOrganizationTree";
        public const string Pages_Administration_OrganizationUnits_ManageMembers = "Pages.Administration.OrganizationUnits.ManageMembers";
        public const string Pages_Administration_OrganizationUnits_ManageRoles = "Pages.Administration.OrganizationUnits.ManageRoles";

        /// <summary>
        /// Dynamic property and property value entries each have a base plus Create, Edit and
        /// Delete named under it.
        /// </summary>
        public const string Pages_DemoUiComponents = "Pages.DemoUiComponents";
        public const string Pages_Administration_DynamicProperties = "Pages.Administration.DynamicProperties";
        public const string Pages_Administration_DynamicProperties_Create = "Pages.Administration.DynamicProperties.Create";
        public const string Pages_Administration_DynamicProperties_Edit = "Pages.Administration.DynamicProperties.Edit";
        public const string Pages_Administration_DynamicProperties_Delete = "Pages.Administration.DynamicProperties.Delete";
        public const string Pages_Administration_DynamicPropertyValue = "Pages.Administration.DynamicPropertyValue";
        public const string Pages_Administration_DynamicPropertyValue_Create = "Pages.Administration.DynamicPropertyValue.Create";
        public const string Pages_Administration_DynamicPropertyValue_Edit = "Pages.Administration.DynamicPropertyValue.Edit";
        public const string Pages_Administration_DynamicPropertyValue_Delete = "Pages.Administration.DynamicPropertyValue.Delete";
        /// <summary>
        /// The subscription entry sits under its own name, while listing send attempts and
        /// resending share Pages.Administration.Webhook, which has no constant of its own.
        /// </summary>
        public const string Pages_Administration_WebhookSubscription = "Pages.Administration.WebhookSubscription";
        public const string Pages_Administration_Webhook_ListSendAttempts = "Pages.Administration.Webhook.ListSendAttempts";
        public const string Pages_Administration_Webhook_ResendWebhook = "Pages.Administration.Webhook.ResendWebhook";
        /// <summary>
        /// Tenant management entries: the base page plus create, edit, delete and feature changes.
        /// </summary>
        public const string Pages_Tenants = "Pages.Tenants";
        public const string Pages_Tenants_Create = "Pages.Tenants.Create";
        public const string Pages_Tenants_Edit = "Pages.Tenants.Edit";
        public const string Pages_Tenants_Delete = "Pages.Tenants.Delete";
        public const string Pages_Tenants_ChangeFeatures = "Pages.Tenants.ChangeFeatures";
        /// <summary>
        /// Host-side entries sit under Pages.Administration.Host, and tenant-side entries sit under
        /// Pages.Tenant or Pages.Administration.Tenant.
        /// </summary>
        public const string Pages_Administration_Host_Dashboard = "Pages.Administration.Host.Dashboard";
        public const string Pages_Administration_Host_Settings = "Pages.Administration.Host.Settings";
        public const string Pages_Tenant_Dashboard = "Pages.Tenant.Dashboard";
        public const string Pages_Administration_Tenant_Settings = "Pages.Administration.Tenant.Settings";
        public const string Pages_Administration_Tenant_SubscriptionManagement = "Pages.Administration.Tenant.SubscriptionManagement";

        /// <summary>
        /// TFTModule group: an administrator, a document editor, validator and publisher, and a
        /// reader, all named under TFTModule.
        /// </summary>
        public const string TFTModule = "TFTModule";
        public const string TFTModule_Administrator = "TFTModule.Administrator";
        public const string TFTModule_DocumentEditor = "TFTModule.DocumentEditor";
        public const string TFTModule_DocumentValidator = "TFTModule.DocumentValidator";
        public const string TFTModule_DocumentPublisher = "TFTModule.DocumentPublisher";
        public const string TFTModule_Reader = "TFTModule.Reader";
        /// <summary>
        /// PycModule group with an administrator and a reader.
        /// </summary>
        public const string PycModule = "PycModule";
        public const string PycModule_Administrator = "PycModule.Administrator";
        public const string PycModule_Reader = "PycModule.Reader";
        /// <summary>
        /// Stands alone, with no parent constant.
        /// </summary>
        public const string Data_Configuration = "Data.Configuration";
    }
}
