namespace Peltafen.Compliance.Workflows
{
    /// <summary>
    /// The next number of a file type's counter.
    /// </summary>
    public class FileTypeSequence
    {
        public long Code { get; set; }
    }
}
