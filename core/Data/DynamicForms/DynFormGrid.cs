using System.Collections.Generic;

namespace Peltafen.Compliance.Data.DynamicForms
{
    public class DynFormGridColumn
    {
        public string ID { get; set; }

        public string Name { get; set; }
    }

    public class DynFormGridItem
    {
        public List<DynFormGridCell> Cells { get; set; } = new List<DynFormGridCell>();
    }

    /// <summary>
    /// The control that stands in a grid row under one column.
    /// </summary>
    public class DynFormGridCell : DynFormControl
    {
        public string ColumnId { get; set; }
    }
}
