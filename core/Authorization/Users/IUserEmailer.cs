namespace Peltafen.Compliance.Authorization.Users
{
    /// <summary>
    /// Sends the mails of a user's account.
    /// </summary>
    public interface IUserEmailer
    {
    }

    /// <summary>
    /// The rules users of a tenant are held to.
    /// </summary>
    public interface IUserPolicy
    {
    }
}
