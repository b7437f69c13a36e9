namespace Peltafen.Compliance.Data.InfoServices
{
    public class DataSetColumn
    {
        public DataSetColumn()
        {
        }

        public DataSetColumn(string name, string displayName, ColumnType type)
        {
            Name = name;
            DisplayName = displayName;
            Type = type;
        }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public ColumnType Type { get; set; }
    }
}
