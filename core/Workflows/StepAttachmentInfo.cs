/*
 * Read model of an attachment a step requests, mapped from RequestedStepAttachment by AutoMapper,
 * with its type and a Required flag.
 */
using Abp.AutoMapper;

namespace Peltafen.Compliance.Workflows
{
    [AutoMapFrom(typeof(RequestedStepAttachment))]
    public class StepAttachmentInfo
    {
        public string StepId { get; set; }

        public long AttachmentTypeId { get; set; }

        public AttachmentType AttachmentType { get; set; }

        public bool Required { get; set; }
    }
}
