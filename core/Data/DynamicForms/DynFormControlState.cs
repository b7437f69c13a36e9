namespace Peltafen.Compliance.Data.DynamicForms
{
    /// <summary>
    /// Whether a control is read-only, visible or required.
    /// </summary>
    public class DynFormControlState
    {
        public bool IsActive { get; set; }
    }
}
