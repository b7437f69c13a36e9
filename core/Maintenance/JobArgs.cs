/*
 * Reads and writes the known maintenance job arguments as typed properties over the base argument
 * dictionary, storing every value as text. Entries that are not among the known names are exposed
 * as AdditionalArgs.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Peltafen.Compliance.Maintenance
{
    /// <summary>
    /// The arguments of a maintenance job: its typed entries and the step switches beside them
    /// (AdditionalArgs).
    /// </summary>
    public class JobArgs : Agent.JobArgs
    {
        /// <summary>
        /// Keys treated as typed entries and therefore left out of AdditionalArgs. A new typed
        /// property needs its key added here, or its entry will also show up there.
        /// </summary>
        private static readonly string[] TypedNames = { nameof(AgentInstance), nameof(DbCleanUpSelectionCommand), "MaintenanceHistoryId", nameof(TargetTenantId), nameof(TenantId), nameof(UserId), nameof(ExecutionId) };

        public string AgentInstance
        {
            get => GetArgumentValue(nameof(AgentInstance));
            set => this[nameof(AgentInstance)] = value;
        }

        public DbCleanUpSelectionCommand DbCleanUpSelectionCommand
        {
            // Stored as JSON text. A missing entry reads as null.
            get => GetArgumentValue(nameof(DbCleanUpSelectionCommand)) is string json ? JsonConvert.DeserializeObject<DbCleanUpSelectionCommand>(json) : null;
            set => this[nameof(DbCleanUpSelectionCommand)] = value == null ? null : JsonConvert.SerializeObject(value);
        }

        public long HistoryId
        {
            // Stored under the key MaintenanceHistoryId, not HistoryId. A missing entry reads as
            // 0, and non-numeric text throws.
            get => long.Parse(GetArgumentValue("MaintenanceHistoryId") ?? "0");
            set => this["MaintenanceHistoryId"] = value.ToString();
        }

        public int TargetTenantId
        {
            // A missing entry reads as 0, and non-numeric text throws.
            get => int.Parse(GetArgumentValue(nameof(TargetTenantId)) ?? "0");
            set => this[nameof(TargetTenantId)] = value.ToString();
        }

        public IEnumerable<JobArg> AdditionalArgs => this.Where(a => !TypedNames.Contains(a.Key)).Select(a => new JobArg(a.Key, a.Value));
    }
}
