using System.Collections.Generic;

namespace Peltafen.Compliance.Data.DynamicForms
{
    /// <summary>
    /// A form as a user sees it: each control with its answer.
    /// </summary>
    public class FormView : List<FormViewControl>
    {
    }

    public class FormViewControl
    {
        public DynFormControl Config { get; set; }

        public DynFormDataControl Data { get; set; }

        public string Value { get; set; }
    }
}
