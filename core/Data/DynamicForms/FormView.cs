using System.Collections.Generic;

namespace Peltafen.Compliance.Data.DynamicForms
{
    /// <summary>
    /// The forms of an entity as a user sees them: each form's sections, each section's controls with their answers.
    /// </summary>
    public class FormView : List<DynamicFormView>
    {
        /// <summary>
        /// Adds a control of an entity's one form, to the last of its sections.
        /// </summary>
        public void Add(FormViewControl control)
        {
            if (Count == 0)
            {
                Add(new DynamicFormView());
            }

            var form = this[Count - 1];
            if (form.DynamicFormSectionViews.Count == 0)
            {
                form.DynamicFormSectionViews.Add(new DynamicFormSectionView());
            }

            var section = form.DynamicFormSectionViews[form.DynamicFormSectionViews.Count - 1];
            control.Order = section.DynamicFormFieldViews.Count;
            section.DynamicFormFieldViews.Add(control);
        }
    }

    public class DynamicFormView
    {
        public int Order { get; set; }

        public string DynamicFormName { get; set; }

        public List<DynamicFormSectionView> DynamicFormSectionViews { get; set; } = new List<DynamicFormSectionView>();
    }

    public class DynamicFormSectionView
    {
        public int Order { get; set; }

        public string DynamicFormSectionName { get; set; }

        public List<FormViewControl> DynamicFormFieldViews { get; set; } = new List<FormViewControl>();
    }

    /// <summary>
    /// A control with its answer; a control shown only when another has a value names that control and value.
    /// </summary>
    public class FormViewControl
    {
        public DynFormControl Config { get; set; }

        public DynFormDataControl Data { get; set; }

        public string Value { get; set; }

        public int Order { get; set; }

        public string DynamicFormFieldId => Config?.ID;

        public string DynamicFormFieldName => Config?.Name;

        public string DependsOnDynamicFormFieldId { get; set; }

        public string DependsOnDynamicFormFieldValue { get; set; }
    }
}
