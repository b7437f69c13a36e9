/*
 * Defines the chat feature, on by default, and a child feature for chatting with other tenants,
 * off by default. Both are checkboxes with localized display names.
 */
using Abp.Application.Features;
using Abp.Localization;
using Abp.UI.Inputs;

namespace Peltafen.Compliance.Chat
{
    public class ChatFeatureProvider : FeatureProvider
    {
        public const string Chat = "App.Chat";

        public const string ChatWithOtherTenants = "App.Chat.WithOtherTenants";

        public override void SetFeatures(IFeatureDefinitionContext context)
        {
            var chat = context.Create(Chat, "true", L("ChatFeature"), inputType: new CheckboxInputType());
            // Created as a child of Chat, so it is listed under it. The default "false" keeps chat
            // with other tenants off until a tenant turns it on.
            chat.CreateChildFeature(ChatWithOtherTenants, "false", L("ChatWithOtherTenantsFeature"), inputType: new CheckboxInputType());
        }

        private static ILocalizableString L(string name)
        {
            // Display names resolve through the Compliance localization source.
            return new LocalizableString(name, ComplianceConsts.LocalizationSourceName);
        }
    }
}
