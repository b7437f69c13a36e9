/*
 * Carries the name of the language the user switches to.
 */
namespace Peltafen.Compliance.Authorization.Users.Profile.Dto
{
    public class ChangeUserLanguageDto
    {
        public string LanguageName { get; set; }
    }
}
