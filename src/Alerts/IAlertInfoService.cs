/*
 * Contract for adding an alert's information to an iText layout Document during report building,
 * and for taking a per-person snapshot for an alert.
 */
using Peltafen.Compliance.Alerts.Operational;
using Peltafen.Compliance.Data.Query;
using iText.Layout;

namespace Peltafen.Compliance.Alerts
{
    public interface IAlertInfoService
    {
        void AddInformationToReport(AlertReportBuilderService builder, Document doc, int tenantId, AlertDto alert);

        void TakeSnapshotForPerson(SqlServerApi dbapi, int tenantId, long alertId, long personId);
    }
}
