using Peltafen.Compliance.Data;

namespace Peltafen.Compliance.Commons
{
    public partial class DescriptiveDataServices
    {
        /// <summary>
        /// A row of a descriptive repository is an active entry of the descriptive table named after it.
        /// </summary>
        protected override IDataModel CreateDataModel(Repository repository)
        {
            return new Descriptive { PartitionKey = repository.Name, IsActive = true };
        }
    }
}
