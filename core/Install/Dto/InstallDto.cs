/*
 * Install input. The admin password is required; the default language is optional.
 */
using System.ComponentModel.DataAnnotations;

namespace Peltafen.Compliance.Install.Dto
{
    public class InstallDto
    {
        [Required]
        public string AdminPassword { get; set; }

        public string DefaultLanguage { get; set; }
    }
}
