/*
 * Password rules: which character classes a password must include, its required length, and after
 * how many days it expires.
 */
namespace Peltafen.Compliance.Security
{
    public class PasswordComplexitySetting
    {
        public bool RequireDigit { get; set; }

        public bool RequireLowercase { get; set; }

        public bool RequireNonAlphanumeric { get; set; }

        public bool RequireUppercase { get; set; }

        public int RequiredLength { get; set; }

        public int PasswordExpireDayCount { get; set; }
    }
}
