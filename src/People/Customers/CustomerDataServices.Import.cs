using Peltafen.Compliance.Data;

namespace Peltafen.Compliance.People.Customers
{
    public partial class CustomerDataServices
    {
        /// <summary>
        /// A row of the repository is a customer as the file gives it.
        /// </summary>
        protected override IDataModel CreateDataModel(Repository repository)
        {
            return new CustomerImportRow();
        }
    }
}
