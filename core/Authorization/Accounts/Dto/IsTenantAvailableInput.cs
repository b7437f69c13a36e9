/*
 * Input for checking tenant availability; it declares no members.
 */
namespace Peltafen.Compliance.Authorization.Accounts.Dto
{
    public class IsTenantAvailableInput
    {
    }
}
