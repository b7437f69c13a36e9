/*
 * Contract that adds operation data to a tenant's alert from its origin operation and RuleResult.
 */
using Peltafen.Compliance.Data.Rules;

namespace Peltafen.Compliance.Alerts
{
    public interface IAlertOriginOperationService
    {
        void AddOperationsData(int tenantId, long alertId, string originOperation, RuleResult ruleResult);
    }
}
