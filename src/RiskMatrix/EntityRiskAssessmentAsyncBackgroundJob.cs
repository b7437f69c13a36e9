/*
 * Runs one risk evaluation of a single entity against a single matrix as a host-side background
 * job. It reads its four arguments from JobArgs under the name constants below and resolves a
 * RiskAssessmentService. Inside one unit of work it loads the matrix configuration and evaluates
 * the entity. Only after the unit of work completes does it build the success notification, which
 * it publishes only when asked to.
 */
using Abp.Dependency;
using Abp.MultiTenancy;
using System.Diagnostics;
using System.Threading.Tasks;
using Peltafen.Compliance.Agent;
using Peltafen.Compliance.Errors;

namespace Peltafen.Compliance.RiskMatrix
{
    [MultiTenancySide(Abp.MultiTenancy.MultiTenancySides.Host)]
    public class EntityRiskAssessmentAsyncBackgroundJob : AgentAsyncBackgroundJobBase<JobArgs>, ITransientDependency
    {
        /// <summary>
        /// Task identification
        /// </summary>
        public const string TaskName = "RiskMatrix.EntityRiskAssessmentJob";

        /// <summary>
        /// Entity id
        /// </summary>
        public const string EntityIdArgName = "EntityId";

        /// <summary>
        /// Matrix id
        /// </summary>
        public const string MatrixIdArgName = "MatrixId";

        /// <summary>
        /// In the case risk not changed, will be not registered in the matrix history
        /// </summary>
        public const string NotRegisterIfEqualsToLastArgName = "NotRegisterIfEqualsToLast";

        /// <summary>
        /// Emit result
        /// </summary>
        public const string EmitSuccessNotificationArgName = "EmitSuccessNotification";

        /// <inheritdoc/>
        public async override Task ExecuteAsync(JobArgs args)
        {
            var sw = new Stopwatch();
            sw.Start();

            var arguments = new
            {
                matrixId = args.ArgumentOf(MatrixIdArgName),
                entityId = args.ArgumentOf(EntityIdArgName),
                notRegisterIfEqualsToLast = args.ArgumentOf(NotRegisterIfEqualsToLastArgName),
                emitSuccessNotification = args.ArgumentOf(EmitSuccessNotificationArgName)
            };

            Logger.Debug($"{TaskName} arguments: MatrixId = {arguments.matrixId}. EntityId = {arguments.entityId}. NotRegisterIfEqualsToLast = {arguments.notRegisterIfEqualsToLast}. EmitSuccessNotification = {arguments.emitSuccessNotification}");

            var riskService = IocResolver.Instance.Resolve<RiskAssessmentService>();
            using (riskService)
            {
                using var wuow = UnitOfWorkManager.Begin();
                using var cntx = riskService.CreateContext();
                // The configuration comes from a cache that is checked against the stored matrix
                // row, so edits to the matrix are picked up here.
                var matrix = await riskService.GetMatrixConfigurationAsync(cntx, arguments.matrixId);

                // With NotRegisterIfEqualsToLast true and a risk hash equal to the entity's
                // previous assessment, nothing is saved and the result is null; otherwise the
                // assessment is saved on the context.
                var result = riskService.ExecuteRiskEvaluation(cntx, matrix,
                    arguments.entityId.NotNull().Property(nameof(arguments.entityId)).AsLong(), arguments.notRegisterIfEqualsToLast);

                // An exception while loading or evaluating leaves the unit of work uncompleted and
                // skips both notification steps.
                await wuow.CompleteAsync();

                // The notification data is built on every successful run; the second format
                // argument is false when the evaluation was skipped as unchanged.
                Agent.Notifications.AgentOperationFinishedNotificationData data = ExecuteSuccessNotification(args,
                    string.Format(L("NotificationRAToUserMessage"), result != null, arguments.entityId));

                if (arguments.emitSuccessNotification)
                {
                    PublishFinishedNotification(data.NotificationForUser, data.SuccessMessageForUser, args);
                }
            }

            sw.Stop();
            Logger.Debug($"'{TaskName}' job has been finished. Execution time: {sw.Elapsed}");
        }
    }
}
