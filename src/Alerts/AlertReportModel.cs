/*
 * Carries everything the PDF report needs about one alert: the alert, its history, attachments,
 * customer, domiciles, corporate structure, workflow instance and jobs. BuildReport may append to
 * CorporateStructure and expects Attachments to be set.
 */
using System.Collections.Generic;
using Peltafen.Compliance.Alerts.Operational;
using Peltafen.Compliance.Logging.Dto;
using Peltafen.Compliance.People;
using Peltafen.Compliance.People.Customers;
using Peltafen.Compliance.People.Structures;
using Peltafen.Compliance.Alerts;
using Peltafen.Compliance.Workflows;

namespace Peltafen.Compliance.Alerts
{
    public class AlertReportModel
    {
        public AlertDto Alert { get; set; }
        public List<AlertDto> History { get; set; }
        public List<AlertAttachmentDto> Attachments { get; set; }
        public CustomerDto Customer { get; set; }
        public List<DomicilioDto> Domicilios { get; set; }
        public List<CorporateStructureDto> CorporateStructure { get; set; }
        public WorkflowInstanceDto WorkflowInstance { get; set; }
        public List<JobDto> Jobs { get; set; }
    }
}
