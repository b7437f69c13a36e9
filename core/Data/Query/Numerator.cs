using System.Threading.Tasks;

namespace Peltafen.Compliance.Data.Query
{
    /// <summary>
    /// A counter kept per tenant under a name, in the table "Numerators"; its SQL takes the values as the
    /// parameters @TenantId, @NumeratorId and @Value.
    /// </summary>
    public class Numerator
    {
        public const string DefaultLookupFilter = "\"TenantId\" = @TenantId AND \"NumeratorId\" = @NumeratorId";

        public Numerator()
        {
        }

        public Numerator(int tenantId, string numeratorId)
        {
            TenantId = tenantId;
            NumeratorId = numeratorId;
        }

        public int TenantId { get; set; }

        public string NumeratorId { get; set; }

        public long Value { get; set; }

        public Task<string> ToMergeSqlString()
        {
            return Task.FromResult("INSERT INTO \"Numerators\" (\"TenantId\", \"NumeratorId\", \"Value\") VALUES (@TenantId, @NumeratorId, @Value) " +
                                   "ON CONFLICT (\"TenantId\", \"NumeratorId\") DO UPDATE SET \"Value\" = EXCLUDED.\"Value\"");
        }

        public Task<string> ToSelectSqlString(string filter)
        {
            return Task.FromResult($"SELECT \"TenantId\", \"NumeratorId\", \"Value\" FROM \"Numerators\" WHERE {filter}");
        }
    }
}
