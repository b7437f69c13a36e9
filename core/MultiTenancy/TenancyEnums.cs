/*
 * Tenancy enums for payment kind, edition time state and database creation choice; all start at 1,
 * so a zero value names no member.
 */
namespace Peltafen.Compliance.MultiTenancy
{
    public enum SubscriptionPaymentType
    {
        NotPaid = 1,
        Paid = 2,
        RecurringAutomatic = 3
    }

    public enum SubscribableEditionTimeType
    {
        ExpiredEdition = 1,
        WillBeExpiredEdition = 2,
        StillActiveEdition = 3,
        AlreadyExpiredEdition = 4,
        NonAssignedOne = 5
    }

    public enum TenantDbCreationMethod
    {
        Create = 1,
        NonCreate = 2
    }
}
