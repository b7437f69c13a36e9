/*
 * Treats JobStatus as a set of bit flags that can be added or cleared, and looks up a status's
 * localized text in the main localization source.
 */
using Abp.Localization;
using Peltafen.Compliance.Workflows;

namespace Peltafen.Compliance.Extensions
{
    public static class JobStatusExtensions
    {
        public static JobStatus Add(this JobStatus status, JobStatus flag)
        {
            return status | flag;
        }

        public static JobStatus Remove(this JobStatus status, JobStatus flag)
        {
            // Clears only the bits of flag and leaves the others. Clearing a flag that is not set
            // changes nothing.
            return status & ~flag;
        }

        /// <summary>
        /// The status as the inboxes name it (Inbox_Status_{status}).
        /// </summary>
        public static string ToStatusText(this JobStatus status)
        {
            return LocalizationHelper.GetString(ComplianceConsts.LocalizationSourceName, $"Inbox_Status_{status}");
        }
    }
}
