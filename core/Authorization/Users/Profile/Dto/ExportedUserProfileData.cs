/*
 * Copy of a user's names, username, email and phone; AutoMapFrom maps only from User into this
 * class, never back.
 */
using Abp.AutoMapper;

namespace Peltafen.Compliance.Authorization.Users.Profile.Dto
{
    [AutoMapFrom(typeof(User))]
    public class ExportedUserProfileData
    {
        public string Name { get; set; }

        public string Surname { get; set; }

        public string UserName { get; set; }

        public string EmailAddress { get; set; }

        public string PhoneNumber { get; set; }
    }
}
