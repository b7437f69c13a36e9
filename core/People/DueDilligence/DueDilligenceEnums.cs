/*
 * Value sets for due diligence processes, steps, results, statuses and document copies. Each enum
 * uses the default values counting up from 0 in declared order, so inserting or reordering members
 * changes the meaning of numbers already stored.
 */
namespace Peltafen.Compliance.People.DueDilligence
{
    public enum DueDilligenceProcessType
    {
        Supplier
    }

    public enum DueDilligenceProcessState
    {
        Started,
        Requested
    }

    public enum DueDilligenceStepState
    {
        Waiting,
        Approved
    }

    public enum DueDilligenceProcessResult
    {
        Pending,
        Approved,
        Rejected
    }

    public enum DueDilligenceProcessStatus
    {
        NotStarted,
        InProggess,
        Suspend,
        Finished
    }

    /// <summary>
    /// The copies of a due diligence's documents handed to the supplier.
    /// </summary>
    public enum DDPCopyType
    {
        NegationCopy,
        RegistrationCopy,
        AcceptanceCopy
    }
}
