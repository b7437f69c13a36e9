/*
 * Gives repository services a feature check for an explicit tenant and a name lookup in the
 * repository list that every instance shares.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Features;
using Peltafen.Compliance.Features;

namespace Peltafen.Compliance.Data
{
    public abstract partial class RepositoryServices
    {
        /// <summary>
        /// The repositories the services hold, shared by every instance.
        /// </summary>
        protected static IList<Repository> repositories = new List<Repository>();

        public IFeatureChecker FeatureChecker { get; set; }

        /// <summary>
        /// The tenant is the one passed in, not the session's.
        /// </summary>
        protected Task<bool> IsEnabledAsync(int? tenantId, string featureName)
        {
            return FeatureChecker.IsEnabledAsync(tenantId, featureName);
        }

        private static bool HoldsRepository(string repositoryName)
        {
            // Names are compared with ==, so the match is exact and case-sensitive.
            return repositories.Any(x => x.Name == repositoryName);
        }
    }
}
