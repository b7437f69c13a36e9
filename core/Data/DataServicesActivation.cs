using System;

namespace Peltafen.Compliance.Data
{
    /// <summary>
    /// A data service made ready for the rows of one repository: each call gives a new empty row of the type it stores.
    /// </summary>
    public class DataServicesActivation
    {
        private readonly Func<object> _createRow;

        public DataServicesActivation(Func<object> createRow)
        {
            _createRow = createRow;
        }

        public object GetDapperEntityType()
        {
            return _createRow();
        }
    }
}
