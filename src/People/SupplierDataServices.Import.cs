using Peltafen.Compliance.Data;

namespace Peltafen.Compliance.People
{
    public partial class SupplierDataServices
    {
        /// <summary>
        /// A row of the repository is a supplier as the file gives it.
        /// </summary>
        protected override IDataModel CreateDataModel(Repository repository)
        {
            return new SupplierImportRow();
        }
    }
}
