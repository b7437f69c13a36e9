using Abp.Application.Features;
using Abp.Dependency;
using Abp.UI;

namespace Peltafen.Compliance.Chat
{
    /// <summary>
    /// A tenant's users chat when the tenant has the chat feature, and with users outside the tenant (the
    /// host's included) when it also has the feature for that. Host users have no features to check.
    /// </summary>
    public class ChatFeatureChecker : ComplianceServiceBase, IChatFeatureChecker, ITransientDependency
    {
        private readonly IFeatureChecker _featureChecker;

        public ChatFeatureChecker(IFeatureChecker featureChecker)
        {
            _featureChecker = featureChecker;
        }

        public void CheckChatFeatures(int? sourceTenantId, int? targetTenantId)
        {
            CheckTenant(sourceTenantId, targetTenantId);
            CheckTenant(targetTenantId, sourceTenantId);
        }

        private void CheckTenant(int? tenantId, int? otherTenantId)
        {
            if (!tenantId.HasValue)
            {
                return;
            }

            if (!_featureChecker.IsEnabled(tenantId.Value, ChatFeatureProvider.Chat))
            {
                throw new UserFriendlyException(L("ChatIsNotEnabledForTenant"));
            }

            if (tenantId != otherTenantId && !_featureChecker.IsEnabled(tenantId.Value, ChatFeatureProvider.ChatWithOtherTenants))
            {
                throw new UserFriendlyException(L("ChatWithOtherTenantsIsNotEnabledForTenant"));
            }
        }
    }
}
