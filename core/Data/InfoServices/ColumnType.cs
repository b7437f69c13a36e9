namespace Peltafen.Compliance.Data.InfoServices
{
    public enum ColumnType
    {
        String,
        Number,
        Date,
        Boolean
    }
}
