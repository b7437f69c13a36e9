using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Peltafen.Compliance.Data.Capture.Services
{
    /// <summary>
    /// The data-quality problems found by the executions of an import service, kept per tenant and execution.
    /// </summary>
    public class DataQualitiesService
    {
        private readonly ConcurrentDictionary<(int?, string), ConcurrentQueue<InputFileException>> _items = new();

        /// <summary>
        /// Converts the text to the column's type; a text that does not convert is recorded as the given problem and
        /// gives null.
        /// </summary>
        public bool Convert(RepositoryColumnTypes type, string text, out object value, int? tenantId, string executionId, InputFileException exception, Repository repository)
        {
            if (Converters.Convert(type, text, out value))
            {
                return true;
            }

            AddDataQuality(tenantId, executionId, exception, repository);
            return false;
        }

        public void AddDataQuality(int? tenantId, string executionId, InputFileException exception, Repository repository)
        {
            _items.GetOrAdd((tenantId, executionId), _ => new ConcurrentQueue<InputFileException>()).Enqueue(exception);
        }

        public List<InputFileException> GetDataQualityItems(int? tenantId, string executionId)
        {
            return _items.TryGetValue((tenantId, executionId), out var items) ? items.ToList() : new List<InputFileException>();
        }
    }
}
