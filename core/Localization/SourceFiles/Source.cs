namespace Peltafen.Compliance.Localization.SourceFiles
{
    /// <summary>
    /// The localization sources of the areas; they share the texts of the Compliance source.
    /// </summary>
    public static class Source
    {
        public const string Globals = "Globals";
        public const string People = "People";
        public const string Workflows = "Workflows";

        public static readonly string[] All = { Globals, People, Workflows };
    }
}
