namespace Peltafen.Compliance.Maintenance
{
    /// <summary>
    /// Any other value is itself the number of years of history to keep.
    /// </summary>
    public enum DbCleanUpHistoryYearStrategyTypes
    {
        AskedYearsBefore = 0
    }
}
