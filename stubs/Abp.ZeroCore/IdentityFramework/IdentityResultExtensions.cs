// Stand-in for Abp.ZeroCore's IdentityResult helpers.
using System.Linq;
using Abp.Localization;
using Abp.UI;
using Microsoft.AspNetCore.Identity;

namespace Abp.IdentityFramework
{
    public static class IdentityResultExtensions
    {
        public static void CheckErrors(this IdentityResult identityResult, ILocalizationManager localizationManager)
        {
            if (identityResult.Succeeded)
            {
                return;
            }

            // Ignores localizationManager; ABP localizes each description before joining.
            throw new UserFriendlyException(string.Join(" ", identityResult.Errors.Select(e => e.Description)));
        }
    }
}
