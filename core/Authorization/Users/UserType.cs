namespace Peltafen.Compliance.Authorization.Users
{
    /// <summary>
    /// Who a user is: one of the tenant's own, or an external user of the eBank portal.
    /// </summary>
    public enum UserType
    {
        Internal,
        ExternalTorlaBex
    }
}
