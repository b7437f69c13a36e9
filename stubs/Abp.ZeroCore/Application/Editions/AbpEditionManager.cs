// Stand-in for Abp.ZeroCore's edition manager.
using System.Linq;
using Abp.Domain.Repositories;
using Abp.Domain.Services;

namespace Abp.Application.Editions
{
    public class AbpEditionManager : IDomainService
    {
        public AbpEditionManager(IRepository<Edition> editionRepository)
        {
            EditionRepository = editionRepository;
        }

        protected IRepository<Edition> EditionRepository { get; }

        public virtual IQueryable<Edition> Editions => EditionRepository.GetAll();
    }
}
