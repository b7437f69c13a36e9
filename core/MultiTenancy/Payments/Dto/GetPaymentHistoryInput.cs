/*
 * Page request for payment history; it adds nothing to the paging members.
 */
using Abp.Application.Services.Dto;

namespace Peltafen.Compliance.MultiTenancy.Payments.Dto
{
    public class GetPaymentHistoryInput : PagedResultRequestDto
    {
    }
}
