/*
 * One unit of the session user, with its display text, a UserIsLeader flag and avatar paths.
 */
namespace Peltafen.Compliance.Organizations.Dto
{
    public class UserOUnit
    {
        public long Id { get; set; }

        public string TextName { get; set; }

        public bool UserIsLeader { get; set; }

        public string AvatarPath { get; set; }

        public string AvatarThumbPath { get; set; }
    }
}
