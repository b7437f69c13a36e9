/*
 * Internal HTTP endpoint, left out of the API explorer and returned without the result wrapper,
 * that takes a worker notification posted by another service and passes it to the worker app
 * service for delivery. The automatic unit of work is switched off so the method can open its own,
 * turn off the MayHaveTenant filter inside it so records of any tenant are visible, and commit
 * only after the push succeeds. Validation failures come back as a JSON error body with the
 * exception's status code; other exceptions propagate.
 */
using Abp.Authorization;
using Abp.Domain.Uow;
using Abp.Notifications;
using Abp.Runtime.Session;
using Abp.UI;
using Abp.Web.Models;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Linq;
using System.Threading.Tasks;
using Peltafen.Compliance.Controllers;
using Peltafen.Compliance.Errors;
using Peltafen.Compliance.Notifications.Dto;
using Peltafen.Compliance.Users.Notifications;
using static Peltafen.Compliance.Authorization.Roles.StaticRoleNames;

namespace Peltafen.Compliance.Notifications
{
    [Route("api/internals/notifications/v1")]
    [Produces("application/json")]
    [DontWrapResult]
    [ApiExplorerSettings(IgnoreApi = true)]
    public partial class InternalNotificationApiApplicationService : ComplianceAppServiceBase
    {
        public InternalNotificationApiApplicationService(INotificationPublisher notificationPublisher)
        {
        }

        [UnitOfWork(IsDisabled = true)]
        [HttpPost("SendWorkerNotifications")]
        public async Task<IActionResult> SendWorkerNotifications(WorkerNotificationData notification)
        {
            try
            {
                // This explicit unit of work replaces the disabled automatic one; if the push
                // throws, CompleteAsync is never reached and nothing is committed.
                using (var unitOfWork = UnitOfWorkManager.Begin())
                {
                    // The tenant filter comes back on when this inner block ends, before the
                    // commit.
                    using (CurrentUnitOfWork.DisableFilter(AbpDataFilters.MayHaveTenant))
                    {
                        await _workerAppService.PushNotificationToWorkerAsync(notification);
                    }

                    await unitOfWork.CompleteAsync();
                }

                return new OkResult(); 
            }
            catch(ValidationException ex)
            {
                Error error = new Error { Message = ex.Message, ValidationErrors = ex.ValidationErrors.Select(e => e.Message).ToList() };
                // The status code comes from the exception, so callers get the validation
                // failure's own code and not 200, with the collected per-field messages in the
                // body.
                var response = new JsonResult(new ErrorResponseDto(err =>
                {
                    err.Message = error.Message;
                    err.Details = error.Details;
                    err.ValidationErrors = error.ValidationErrors;
                }))
                { StatusCode = ex.StatusCode };
                return response;
            }
        }
    }
}
