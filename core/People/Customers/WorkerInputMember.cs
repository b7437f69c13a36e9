namespace Peltafen.Compliance.People.Customers
{
    /// <summary>
    /// The member (customer) on whose behalf a background work sends its files.
    /// </summary>
    public class WorkerInputMember
    {
        public Customer SenderMember { get; set; }
    }
}
