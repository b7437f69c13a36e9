/*
 * Selects one descriptive table by PartitionKey, with an optional text Filter.
 */
namespace Peltafen.Compliance.Commons
{
    public class DescriptiveListInput
    {
        public string PartitionKey { get; set; }

        public string Filter { get; set; }
    }
}
