namespace Peltafen.Compliance.Core
{
    public static class CONSTANTS
    {
        /// <summary>
        /// Joins a control's name and an option's name into the name of the option's column.
        /// </summary>
        public const string DYNAMIC_FORM_CONTROL_OPTION_SEPARATOR = "__";

        public const string DYNAMIC_FORM_SELECTED_VALUES_SEPARATOR = ",";

        public const string DYNAMIC_FORM_VIEW_COLUMN = "DynamicFormView";

        public const string DYNAMIC_FORM_OPTION_NOT_SELECTED = "0";

        public const string DYNAMIC_FORM_OPTION_IS_SELECTED = "1";

        public static class DYNAMIC_FORM_VALUE_TYPE_NAMES
        {
            public const string Value = "Value";
        }
    }
}
