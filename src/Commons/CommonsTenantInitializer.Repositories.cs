/*
 * Gives the tenant initializer, as settable properties the container can fill, the unit of work
 * manager and the repositories of descriptives, countries, states, businesses and branches.
 */
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Peltafen.Compliance.Parameterization.Geo;

namespace Peltafen.Compliance.Commons
{
    public partial class CommonsTenantInitializer
    {
        public IUnitOfWorkManager UnitOfWorkManager { get; set; }

        public IRepository<Descriptive, long> DescriptiveRepository { get; set; }

        public IRepository<Country, long> CountryRepository { get; set; }

        public IRepository<State, long> StateRepository { get; set; }

        public IRepository<Empresa> BusinessRepository { get; set; }

        public IRepository<Sucursal> BranchRepository { get; set; }
    }
}
