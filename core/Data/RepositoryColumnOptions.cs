namespace Peltafen.Compliance.Data
{
    public class RepositoryColumnOptions
    {
        public string ColumnName { get; set; }
    }
}
