/*
 * Holds one pending document notification, its publishers, reader and document, between
 * DocumentsJob's collecting and sending loops.
 */
using Abp;

namespace Peltafen.Compliance.Documents
{
    internal class Notifier
    {
        public UserIdentifier[] publishers { get; set; }

        public UserIdentifier reader { get; set; }

        public Document item { get; set; }
    }
}
