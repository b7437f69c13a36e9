/*
 * Data transfer class with no members.
 */
namespace Peltafen.Compliance.Authorization.Users.Dto
{
    public class UserNameDto
    {
    }
}
