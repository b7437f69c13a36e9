/*
 * Checks a captcha response asynchronously; the task carries no result value.
 */
using System.Threading.Tasks;


namespace Peltafen.Compliance.Security.Recaptcha
{
    public interface IRecaptchaValidator
    {
        Task ValidateAsync(string captchaResponse);
    }
}
