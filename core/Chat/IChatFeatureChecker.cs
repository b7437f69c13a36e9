/*
 * Contract for checking that two tenants may chat; either id may be null for the host.
 */
namespace Peltafen.Compliance.Chat
{
    public interface IChatFeatureChecker
    {
        void CheckChatFeatures(int? sourceTenantId, int? targetTenantId);
    }
}
