namespace Peltafen.Compliance.Workflows
{
    /// <summary>
    /// Whether a unit of a definition or step is where its workflows start or whereto its jobs go.
    /// </summary>
    public enum ouLevel
    {
        START_LEVEL,
        TARGET_LEVEL
    }
}
