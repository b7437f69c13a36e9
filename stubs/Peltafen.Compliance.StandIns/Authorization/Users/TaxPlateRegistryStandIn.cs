// Stand-in for the tax authority's tax plate register, which these machines can't reach: a plate counts as
// registered when it is a 10-digit tax number or an 11-digit identity number.
using System.Linq;
using System.Threading.Tasks;
using Abp.Dependency;

namespace Peltafen.Compliance.Authorization.Users
{
    public class TaxPlateRegistryStandIn : ITaxPlateRegistry, ITransientDependency
    {
        public Task<bool> IsRegisteredAsync(string taxPlate)
        {
            return Task.FromResult(taxPlate != null && (taxPlate.Length == 10 || taxPlate.Length == 11) && taxPlate.All(char.IsDigit));
        }
    }
}
