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
}
