namespace Peltafen.Compliance.Data.DynamicForms
{
    /// <summary>
    /// A model value that selects an option of an external options list.
    /// </summary>
    public interface IOptionValue
    {
        string GetOptionValue();
    }
}
