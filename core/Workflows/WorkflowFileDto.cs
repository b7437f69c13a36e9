using System.Collections.Generic;
using System.Text.Json.Serialization;
using Peltafen.Compliance.Dto;

namespace Peltafen.Compliance.Workflows
{
    /// <summary>
    /// A case file with its jobs, and its routing sheet as a PDF to fetch.
    /// </summary>
    public class WorkflowFileDto
    {
        [JsonIgnore]
        public WorkflowInstance File { get; set; }

        [JsonIgnore]
        public List<Job> Jobs { get; set; }

        public FileDto Pdf { get; set; }
    }
}
