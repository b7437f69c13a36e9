namespace Peltafen.Compliance.Commons
{
    /// <summary>
    /// One descriptive table: its partition key as Name, and its entries.
    /// </summary>
    public class DescriptiveGroupDto
    {
        public DescriptiveGroupDto(string name, string displayName)
        {
            Name = name;
            DisplayName = displayName;
        }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public DescriptiveDto[] Values { get; set; }
    }
}
