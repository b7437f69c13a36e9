/*
 * Test implementations of the segment provider, info service and value provider contracts that
 * return fixed data, so the segment and rule builder tests can check the services that query and
 * merge them. DescriptiveSegmentProvider builds segments over the Descriptive model filtered by
 * PartitionKey. Each info service gives one data set, and the country service echoes its arguments
 * so tests can see what was passed. The risk level provider gives two fixed options.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp;
using Peltafen.Compliance.Data;
using Peltafen.Compliance.Data.InfoServices;
using Peltafen.Compliance.Data.Segments;

namespace Peltafen.Compliance.Tests.Data
{
    /// <summary>
    /// Offers segments of the descriptive entries, as the People provider offers segments of persons.
    /// </summary>
    public class DescriptiveSegmentProvider : ISegmentProvider
    {
        public string Caption => "Descriptives";

        public async Task<Segment> GetSegmentAsync(int? tenantId, string name)
        {
            // Returns null when no segment has that name; the segments do not vary by tenant.
            return (await GetSegmentsAsync(tenantId)).FirstOrDefault(s => s.Name == name);
        }

        public Task<IEnumerable<Segment>> GetSegmentsAsync(int? tenantId)
        {
            return Task.FromResult<IEnumerable<Segment>>(new[]
            {
                Segment("Banks", "Bank", "Finance"),
                Segment("Countries", "Country", "Geo")
            });
        }

        /// <summary>
        /// Each segment gets one PartitionKey filter with no operator set, and its categories
        /// decide which category queries include it.
        /// </summary>
        public static Segment Segment(string name, string partitionKey, params string[] categories)
        {
            return new Segment
            {
                Name = name,
                ModelName = "Descriptive",
                Categories = categories,
                Filters = { new SegmentFilter { Property = "PartitionKey", Value = partitionKey } }
            };
        }
    }

    public class CountrySegmentedInfoService : ISegmentedInfoService
    {
        public Task<DataSet[]> GetDataSetsAsync()
        {
            return Task.FromResult(new[] { new DataSet("Paises", new[] { new DataSetColumn("Code", "Codigo", ColumnType.String) }) });
        }

        public Task<NameValue[]> GetOptionsAsync(string dataSetName, string dataSetColumnName)
        {
            // Echoes the data set name as the option name and the column name as its value.
            return Task.FromResult(new[] { new NameValue(dataSetName, dataSetColumnName) });
        }

        public Task<NameValue[]> GetOptionsAsync(string dataSetName, string dataSetColumnName, int step, string[] selectedValues)
        {
            // Gives one option per selected value, named by the value, with the step as its value;
            // an empty selection gives no options.
            return Task.FromResult(selectedValues.Select(v => new NameValue(v, step.ToString())).ToArray());
        }
    }

    public class BankSegmentedInfoService : ISegmentedInfoService
    {
        public Task<DataSet[]> GetDataSetsAsync()
        {
            // Has no columns and gives no options; only its name is used, to check merging and
            // sorting.
            return Task.FromResult(new[] { new DataSet("Bancos", new DataSetColumn[0]) });
        }

        public Task<NameValue[]> GetOptionsAsync(string dataSetName, string dataSetColumnName)
        {
            return Task.FromResult(new NameValue[0]);
        }

        public Task<NameValue[]> GetOptionsAsync(string dataSetName, string dataSetColumnName, int step, string[] selectedValues)
        {
            return Task.FromResult(new NameValue[0]);
        }
    }

    public class RiskLevelValueProvider : IValueProvider
    {
        public string DisplayName => "Niveles de riesgo";

        public Task<NameValue[]> GetOptionsAsync()
        {
            return Task.FromResult(new[] { new NameValue("Alto", "H"), new NameValue("Bajo", "L") });
        }
    }
}
