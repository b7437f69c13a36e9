namespace Peltafen.Compliance.Data.Capture
{
    /// <summary>
    /// The text (MappingKey) that stands for one option of a repository column.
    /// </summary>
    public class PlainTextOptionMapping
    {
        public OptionMappingType OptionMappingType { get; set; }

        public string RepositoryColumnId { get; set; }

        public long RepositoryColumnOptionId { get; set; }

        public string MappingKey { get; set; }
    }
}
