/*
 * Holds the callbacks AlertGenerationService can raise, each defaulting to an empty delegate.
 * StartWorkflowFailed receives the configuration, the alert (null when raised from a failed save)
 * and the validation exception.
 */
using System;
using Peltafen.Compliance.Alerts.Operational;
using Peltafen.Compliance.Alerts.Parametrization;
using Peltafen.Compliance.Errors;

namespace Peltafen.Compliance.Alerts
{
    public class AlertGenerationServiceNotifications
    {
        public Action AlertGenerationProcessCompleted { get; set; } = () => { };
        public Action<RuleConfigurationDto, Alert, ValidationException> StartWorkflowFailed { get; set; } = (c, a, v) => { };
    }
}
