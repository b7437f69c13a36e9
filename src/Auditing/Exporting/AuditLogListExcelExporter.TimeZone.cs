/*
 * Gives the audit log Excel exporter a time zone converter and the current session, both taken
 * through its constructor and kept in read-only fields.
 */
using Abp.Runtime.Session;
using Abp.Timing.Timezone;

namespace Peltafen.Compliance.Auditing.Exporting
{
    public partial class AuditLogListExcelExporter
    {
        private readonly ITimeZoneConverter _timeZoneConverter;
        private readonly IAbpSession _abpSession;

        public AuditLogListExcelExporter(ITimeZoneConverter timeZoneConverter, IAbpSession abpSession)
        {
            _timeZoneConverter = timeZoneConverter;
            _abpSession = abpSession;
        }
    }
}
