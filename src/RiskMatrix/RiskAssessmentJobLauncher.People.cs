using Abp.Dependency;
using Peltafen.Compliance.Agent;

namespace Peltafen.Compliance.RiskMatrix
{
    /// <summary>
    /// The members of the risk assessment launcher that the people service calls: the changes of a customer or
    /// supplier that ask for its assessment, and the launch of an entity's assessment against its matrix.
    /// </summary>
    public class RiskAssessmentJobLauncher : ITransientDependency
    {
        public const string CHANGE_eba_customer = "CHANGE_eba_customer";

        public const string CHANGE_eba_supplier = "CHANGE_eba_supplier";

        public void LaunchEntityBackgroundJob(int tenantId, long userId,
            long matrixId, long entityId, bool notRegisterIfEqualsToLast = false, bool emitSuccessNotification = false)
        {
            var jobArgs = new JobArgs
            {
                { "MatrixId", matrixId.ToString() },
                { "EntityId", entityId.ToString() },
                { "NotRegisterIfEqualsToLast", notRegisterIfEqualsToLast.ToString() },
                { "EmitSuccessNotification", emitSuccessNotification.ToString() }
            };

            BackgroundTaskManager.Enqueue(tenantId, userId, "RiskMatrix.EntityRiskAssessmentJob", jobArgs);
        }
    }
}
