namespace Peltafen.Compliance.Workflows
{
    /// <summary>
    /// A further user a forwarded job is assigned to, for a choice.
    /// </summary>
    public class ForwardAssignment
    {
        public string ChoiceTargetId { get; set; }

        public long TargetUserId { get; set; }
    }
}
