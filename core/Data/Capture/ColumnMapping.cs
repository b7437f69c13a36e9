/*
 * Links a repository column to its source field, with optional input-to-output value pairs for
 * option columns.
 */
namespace Peltafen.Compliance.Data.Capture
{
    public class ColumnMapping
    {
        public string ColumnName { get; set; }

        public string Path { get; set; }

        public int Index { get; set; }

        public bool HasOptions { get; set; }

        public OptionInputPair[] OptionMappings { get; set; } = new OptionInputPair[0];
    }
}
