using Peltafen.Compliance.Data;

namespace Peltafen.Compliance.People
{
    public partial class PersonActividadCaptureOnlyDataServices
    {
        /// <summary>
        /// A row of the repository is an activity of a person as the file gives it.
        /// </summary>
        protected override IDataModel CreateDataModel(Repository repository)
        {
            return new PersonActividadImportRow();
        }
    }
}
