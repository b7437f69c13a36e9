namespace Peltafen.Compliance.Data
{
    /// <summary>
    /// The type of a column of a data set or of an importable repository.
    /// </summary>
    public enum ColumnType
    {
        String,
        Number,
        Date,
        Boolean,
        Enum,
        Text,
        Reference,
        Numeric,
        Alphanumeric,
        DropDownList
    }
}
