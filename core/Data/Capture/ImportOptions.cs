/*
 * The options of a plain-text file: header rows, data rows, delimiter and layout.
 */
namespace Peltafen.Compliance.Data.Capture
{
    public class ImportOptions
    {
        public int HeaderRow { get; set; }

        public int NumHeaderRows { get; set; }

        public int NumDataRows { get; set; }

        public char Delimiter { get; set; }

        public ConfigurationType FileFormat { get; set; }
    }
}
