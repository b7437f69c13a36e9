using Abp.Application.Features;
using Abp.Localization;
using Abp.UI.Inputs;

namespace Peltafen.Compliance.Features
{
    /// <summary>
    /// The modules and catalogues a tenant's edition or the host can switch off; all are on by default
    /// and shown with the editions offered at sign-up.
    /// </summary>
    public class AppFeatureProvider : FeatureProvider
    {
        public const string IsVisibleFeatureName = "IsVisible";

        public override void SetFeatures(IFeatureDefinitionContext context)
        {
            foreach (var name in new[]
                     {
                         AppFeatures.Countries, AppFeatures.MainActivity, AppFeatures.Banks, AppFeatures.Businesses,
                         AppFeatures.Clients, AppFeatures.AuthorizedPeople, AppFeatures.IntermediaryPeople,
                         AppFeatures.SuspiciousOriginProfiles, AppFeatures.CurrencyValuations, AppFeatures.TFTModule,
                         AppFeatures.PycModule
                     })
            {
                var feature = context.Create(name, "true", L(name), inputType: new CheckboxInputType());
                feature[IsVisibleFeatureName] = true;
            }
        }

        private static ILocalizableString L(string name)
        {
            return new LocalizableString(name, ComplianceConsts.LocalizationSourceName);
        }
    }
}
