namespace Peltafen.Compliance.Data.Fetches
{
    /// <summary>
    /// Fetches the row of an id for a tenant; a negative tenant id stands for the tenant of the session.
    /// </summary>
    public class FetchClause
    {
        public FetchClause(int tenantId, int id)
        {
            TenantId = tenantId;
            Id = id;
        }

        public int TenantId { get; }

        public int Id { get; }
    }
}
