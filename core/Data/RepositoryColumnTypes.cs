/*
 * The value types a repository column can hold.
 */
namespace Peltafen.Compliance.Data
{
    public enum RepositoryColumnTypes
    {
        String,
        Integer,
        Decimal,
        Boolean,
        DateTime
    }
}
