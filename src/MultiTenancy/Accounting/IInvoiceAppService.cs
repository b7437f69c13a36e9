/*
 * Contract to read invoice data for a long entity id and to create an invoice from a
 * CreateInvoiceDto.
 */
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Peltafen.Compliance.MultiTenancy.Accounting.Dto;

namespace Peltafen.Compliance.MultiTenancy.Accounting
{
    public interface IInvoiceAppService
    {
        Task<InvoiceDto> GetInvoiceInfo(EntityDto<long> input);

        Task CreateInvoice(CreateInvoiceDto input);
    }
}
