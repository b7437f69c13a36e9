/*
 * Accepts every captcha response without checking it: ValidateAsync returns a completed task, and
 * each read of Instance creates a new validator.
 */
using System.Threading.Tasks;

namespace Peltafen.Compliance.Security.Recaptcha
{
    public class NullRecaptchaValidator : IRecaptchaValidator
    {
        public static NullRecaptchaValidator Instance => new NullRecaptchaValidator();

        public Task ValidateAsync(string captchaResponse)
        {
            return Task.CompletedTask;
        }
    }
}
