namespace Peltafen.Compliance.Data.Segments
{
    /// <summary>
    /// One condition of a segment: a property of the model compared with a value, or, with a
    /// DynFormControlId, the answer to that control in the form data the property holds.
    /// </summary>
    public class SegmentFilter
    {
        public string Property { get; set; }

        public string Operator { get; set; } = "=";

        public object Value { get; set; }

        public string DynFormControlId { get; set; }
    }
}
