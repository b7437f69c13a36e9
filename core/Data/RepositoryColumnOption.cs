namespace Peltafen.Compliance.Data
{
    /// <summary>
    /// One allowed value of a column: the text read (Key) and the value stored.
    /// </summary>
    public class RepositoryColumnOption
    {
        public long Id { get; set; }

        public RepositoryColumnTypes Type { get; set; }

        public string Key { get; set; }

        public string Value { get; set; }
    }
}
