namespace Peltafen.Compliance.Data.DynamicForms
{
    /// <summary>
    /// A property of an entity whose value hides or shows a tab of its form: the tab, the condition key and the value.
    /// </summary>
    public class DynFormPropertyInfo
    {
        public long TabId { get; set; }

        public string Property { get; set; }

        public string TabConditionKey { get; set; }

        public object TabConditionValue { get; set; }
    }

    public enum IdentifierType
    {
        Default
    }
}
