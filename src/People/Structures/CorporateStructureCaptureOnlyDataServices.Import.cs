using Peltafen.Compliance.Data;

namespace Peltafen.Compliance.People.Structures
{
    public partial class CorporateStructureCaptureOnlyDataServices
    {
        /// <summary>
        /// A row of the repository is a member of a corporate structure as the file gives it.
        /// </summary>
        protected override IDataModel CreateDataModel(Repository repository)
        {
            return new CorporateStructureImportRow();
        }
    }
}
