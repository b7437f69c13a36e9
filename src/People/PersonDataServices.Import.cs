using Peltafen.Compliance.Data;

namespace Peltafen.Compliance.People
{
    public partial class PersonDataServices
    {
        /// <summary>
        /// A row of the repository is a person as the file gives it.
        /// </summary>
        protected override IDataModel CreateDataModel(Repository repository)
        {
            return new PersonImportRow();
        }
    }
}
