using System.ComponentModel.DataAnnotations;
using Peltafen.Compliance.Configuration.Dto;

namespace Peltafen.Compliance.Install.Dto
{
    public class InstallDto
    {
        [Required]
        public string AdminPassword { get; set; }

        public string DefaultLanguage { get; set; }

        public EmailSettingsEditDto SmtpSettings { get; set; }
    }
}
