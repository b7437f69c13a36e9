/*
 * Hands out a new invoice number for the named table, asynchronously.
 */
using System.Threading.Tasks;

namespace Peltafen.Compliance.MultiTenancy.Accounting
{
    public interface IInvoiceNumberGenerator
    {
        Task<string> GetNewInvoiceNumber(string tableName);
    }
}
