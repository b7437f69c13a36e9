/*
 * Returns the last dot-separated segment that has no digits and is not "Appservice" or "Proxy", so
 * "A.Users.Proxy" gives "Users"; if no segment qualifies, Last throws.
 */
using System.Linq;
using Abp.Dependency;

namespace Peltafen.Compliance.Auditing
{
    public class NamespaceStripper : INamespaceStripper, ITransientDependency
    {
        public string StripNameSpace(string serviceName)
        {
            string[] ignoredSegments = { "Appservice", "Proxy" };
            return serviceName.Split(".").Last(x => x.All(c => !char.IsDigit(c)) && !ignoredSegments.Contains(x));
        }
    }
}
