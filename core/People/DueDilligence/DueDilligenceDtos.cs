/*
 * Shapes for reading and acting on due diligence processes. They cover an input that approves a
 * step or leaves it waiting, the result of that action, and process and step read models filled
 * from the entities by AutoMapper.
 */
using System;
using System.Collections.Generic;
using Abp.AutoMapper;
using Peltafen.Compliance.Storage;

namespace Peltafen.Compliance.People.DueDilligence
{
    /// <summary>
    /// A step of the due diligence of a supplier (ProcessId): approved or left waiting, with the approver's observations.
    /// </summary>
    public class DueDilligenceActionEditInput
    {
        public long ProcessId { get; set; }

        public bool Approved { get; set; }

        public string Observations { get; set; }
    }

    /// <summary>
    /// Holds a stored binary object and a tree serialized as a JSON string; either may be left
    /// null.
    /// </summary>
    public class DueDilligenceActionResult
    {
        public BinaryObject BinaryObject { get; set; }

        public string TreeDataJson { get; set; }
    }

    [AutoMapFrom(typeof(DueDilligenceProcess))]
    public class DueDilligenceProcessDto
    {
        public long Id { get; set; }

        public DueDilligenceProcessType ProcessType { get; set; }

        public long ProcessId { get; set; }

        public DateTimeOffset StartTime { get; set; }

        public DueDilligenceProcessState State { get; set; }

        public long? CurrentStepId { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Starts as an empty list. DueDilligenceProcess has no Steps member for AutoMapper to
        /// copy, so the caller adds the steps.
        /// </summary>
        public List<DueDilligenceProcessStepDto> Steps { get; set; } = new List<DueDilligenceProcessStepDto>();
    }

    [AutoMapFrom(typeof(DueDilligenceProcessStep))]
    public class DueDilligenceProcessStepDto
    {
        public long Id { get; set; }

        public DateTimeOffset Time { get; set; }

        public DueDilligenceStepState State { get; set; }

        public long ApproverUserId { get; set; }

        public int Sequence { get; set; }

        public string Observations { get; set; }
    }
}
