/*
 * One control of a dynamic form: how it is displayed, its value type, its options, and its
 * read-only, visible and required states. Options can hold nested sub-controls, and SubControlList
 * walks them at every depth. The copy constructor copies the definition fields. It does not copy
 * GridColumns or GridItems, which start as empty lists.
 */
using System.Collections.Generic;
using System.Linq;

namespace Peltafen.Compliance.Data.DynamicForms
{
    /// <summary>
    /// A control of a form configuration.
    /// </summary>
    public class DynFormControl
    {
        public DynFormControl()
        {
        }

        /// <summary>
        /// Copies by reference: the copy shares the Options list and the state objects with the
        /// source. GridColumns and GridItems are not copied.
        /// </summary>
        public DynFormControl(DynFormControl source)
        {
            ID = source.ID;
            Name = source.Name;
            DisplayType = source.DisplayType;
            DataType = source.DataType;
            ControlType = source.ControlType;
            OptionsName = source.OptionsName;
            UseExternalOptions = source.UseExternalOptions;
            Options = source.Options;
            IsHostOnly = source.IsHostOnly;
            NotForRuleBuilding = source.NotForRuleBuilding;
            NotForRiskMatrixConcept = source.NotForRiskMatrixConcept;
            MappingModelProperty = source.MappingModelProperty;
            MappingExpression = source.MappingExpression;
            ReadOnly = source.ReadOnly;
            Visible = source.Visible;
            Required = source.Required;
            DefaultValueType = source.DefaultValueType;
        }

        public string ID { get; set; }

        public string Name { get; set; }

        public DynFormDisplayType DisplayType { get; set; }

        public DynFormValueType DataType { get; set; }

        public DynFormControlType ControlType { get; set; }

        /// <summary>
        /// The descriptive table the options come from when they are external.
        /// </summary>
        public string OptionsName { get; set; }

        public bool UseExternalOptions { get; set; }

        public List<DynFormControlOption> Options { get; set; } = new List<DynFormControlOption>();

        public bool IsHostOnly { get; set; }

        public bool NotForRuleBuilding { get; set; }

        public bool NotForRiskMatrixConcept { get; set; }

        public string MappingModelProperty { get; set; }

        public string MappingExpression { get; set; }

        public DynFormControlState ReadOnly { get; set; } = new DynFormControlState();

        /// <summary>
        /// A new control is visible unless this is changed; read-only and required start off.
        /// </summary>
        public DynFormControlState Visible { get; set; } = new DynFormControlState { IsActive = true };

        public DynFormControlState Required { get; set; } = new DynFormControlState();

        public DynFormDefaultValue DefaultValueType { get; set; }

        public List<DynFormGridColumn> GridColumns { get; set; } = new List<DynFormGridColumn>();

        public List<DynFormGridItem> GridItems { get; set; } = new List<DynFormGridItem>();

        /// <summary>
        /// True for input controls, except those displayed as an image or a table.
        /// </summary>
        public bool IsInputControl => ControlType == DynFormControlType.Input && DisplayType != DynFormDisplayType.Image && DisplayType != DynFormDisplayType.Table;

        public bool IsOptionsList => DisplayType == DynFormDisplayType.Select || DisplayType == DynFormDisplayType.RadioList || DisplayType == DynFormDisplayType.CheckList;

        public List<DynFormGridColumn> GetGirdColumns()
        {
            return GridColumns;
        }

        public bool HasOptions()
        {
            // External options count even when the local Options list is empty.
            return UseExternalOptions || Options.Any();
        }

        /// <summary>
        /// The controls shown under the options of this control, at any depth.
        /// </summary>
        public IEnumerable<DynFormControl> SubControlList()
        {
            // Walks depth first: each sub-control comes right before its own descendants. For
            // example, an option holding control A, whose own option holds B, gives A and then B.
            return Options.SelectMany(o => o.SubControls).SelectMany(c => new[] { c }.Concat(c.SubControlList()));
        }
    }
}
