/*
 * Gives a localization manager access to every segmented info service registered in the global IoC
 * container.
 */
using System.Collections.Generic;
using Abp.Dependency;
using Abp.Localization;

namespace Peltafen.Compliance.Data.InfoServices
{
    public static class InfoServiceExtensions
    {
        /// <summary>
        /// The registered info services.
        /// </summary>
        public static IEnumerable<ISegmentedInfoService> GetServices(this ILocalizationManager localizationManager)
        {
            // The localization manager itself is not used; each call resolves all registrations
            // from the container again.
            return IocManager.Instance.ResolveAll<ISegmentedInfoService>();
        }
    }
}
