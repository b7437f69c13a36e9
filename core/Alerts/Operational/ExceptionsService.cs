/*
 * Domain service that looks up alert exceptions in their repository, one customer at a time.
 */
using System.Linq;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Domain.Services;

namespace Peltafen.Compliance.Alerts.Operational
{
    public class ExceptionsService : DomainService, ITransientDependency
    {
        private readonly IRepository<AlertException, long> _alertExceptionRepository;

        public ExceptionsService(IRepository<AlertException, long> alertExceptionRepository)
        {
            _alertExceptionRepository = alertExceptionRepository;
        }

        /// <summary>
        /// The ids of the rules that raise no alerts on the customer.
        /// </summary>
        public long[] GetForCustomer(long customerId)
        {
            // Filters by customer and keeps only rule ids. A rule listed twice for a customer
            // appears twice, and a customer with no exceptions yields an empty array.
            return _alertExceptionRepository.GetAll().Where(e => e.CustomerId == customerId).Select(e => e.RuleId).ToArray();
        }
    }
}
