/*
 * Holds the commons service's repositories and resolves the tenant to work under. A call without a
 * branch office uses the session's tenant. A call with one reads the tenant from that branch row.
 */
using System.Threading.Tasks;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Peltafen.Compliance.Parameterization.Geo;

namespace Peltafen.Compliance.Commons
{
    public partial class CommonsApplicationService
    {
        private readonly DescriptiveTablesProvider _descriptiveTablesProvider;
        private readonly IRepository<Country, long> _countryRepository;
        private readonly IRepository<State, long> _stateRepository;
        private readonly IRepository<City, long> _cityRepository;
        private readonly IRepository<Descriptive, long> _descriptiveRepository;
        private readonly IRepository<Empresa> _empresaRepository;
        private readonly IRepository<Sucursal> _sucursalRepository;
        private readonly IRepository<Pais, long> _paisRepository;
        private readonly IRepository<Provincia, long> _provinciaRepository;

        /// <summary>
        /// The tenant that holds the given branch office, or the caller's tenant when none is given.
        /// </summary>
        private async Task<int?> GetAuthTenantId(int? branchOfficeId)
        {
            if (!branchOfficeId.HasValue)
            {
                return AbpSession.TenantId;
            }

            // Disabling the MayHaveTenant filter lets a branch of another tenant, or of the host,
            // be found. The using block turns the filter back on when the lookup ends.
            using (CurrentUnitOfWork.DisableFilter(AbpDataFilters.MayHaveTenant))
            {
                // GetAsync throws when no branch has the id, so a missing branch fails the call
                // rather than giving a null tenant.
                return (await _sucursalRepository.GetAsync(branchOfficeId.Value)).TenantId;
            }
        }
    }
}
