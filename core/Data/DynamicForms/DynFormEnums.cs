namespace Peltafen.Compliance.Data.DynamicForms
{
    public enum DynFormDisplayType
    {
        Text,
        Number,
        Date,
        CheckBox,
        Select,
        RadioList,
        CheckList,
        Image,
        Table
    }

    public enum DynFormValueType
    {
        Text,
        Number,
        Date
    }

    public enum DynFormControlType
    {
        Input,
        Grid
    }

    public enum DynFormDefaultValueType
    {
        None,
        Segment
    }

    public static class DynFormDisplayTypeExtensions
    {
        /// <summary>
        /// The key under which a control of this display type keeps its answer.
        /// </summary>
        public static string GetValue(this DynFormDisplayType displayType)
        {
            return displayType.ToString();
        }
    }
}
