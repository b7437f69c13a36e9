/*
 * The chosen database clean-up: whether to remove historic entries, plus a year strategy and a
 * number of years.
 */
namespace Peltafen.Compliance.Maintenance
{
    public record DbCleanUpSelectionCommand
    {
        public bool IsCleanUpHistoricEntries { get; set; }

        public DbCleanUpHistoryYearStrategyTypes DbCleanUpHistoryYearStrategy { get; set; }

        public int DbCleanUpHistoryYearsNumber { get; set; }
    }
}
