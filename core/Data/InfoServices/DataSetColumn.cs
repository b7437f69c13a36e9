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

        public bool Key { get; set; }

        public string Service { get; set; }

        /// <summary>
        /// The column of another data set that a calculated column takes its values from.
        /// </summary>
        public PeerInfo Peer { get; set; }

        public TextColumnFilter Filter { get; set; }
    }
}
