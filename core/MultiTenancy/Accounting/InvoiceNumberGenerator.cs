using System.Linq;
using System.Threading.Tasks;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Linq;

namespace Peltafen.Compliance.MultiTenancy.Accounting
{
    /// <summary>
    /// Numbers the invoices of the payments kept in the given table one after another: the next
    /// number is one above the highest given so far.
    /// </summary>
    public class InvoiceNumberGenerator : IInvoiceNumberGenerator, ITransientDependency
    {
        private readonly IRepository<Invoice> _invoiceRepository;
        private readonly IAsyncQueryableExecuter _asyncQueryableExecuter;

        public InvoiceNumberGenerator(IRepository<Invoice> invoiceRepository, IAsyncQueryableExecuter asyncQueryableExecuter)
        {
            _invoiceRepository = invoiceRepository;
            _asyncQueryableExecuter = asyncQueryableExecuter;
        }

        public async Task<string> GetNewInvoiceNumber(string tableName)
        {
            var numbers = await _asyncQueryableExecuter.ToListAsync(_invoiceRepository.GetAll().Select(i => i.InvoiceNo));
            return (numbers.Select(n => long.TryParse(n, out var number) ? number : 0).DefaultIfEmpty().Max() + 1).ToString();
        }
    }
}
