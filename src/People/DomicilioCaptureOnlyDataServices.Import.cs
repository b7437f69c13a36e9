using Peltafen.Compliance.Data;

namespace Peltafen.Compliance.People
{
    public partial class DomicilioCaptureOnlyDataServices
    {
        /// <summary>
        /// A row of the repository is an address as the file gives it.
        /// </summary>
        protected override IDataModel CreateDataModel(Repository repository)
        {
            return new DomicilioImportRow();
        }
    }
}
