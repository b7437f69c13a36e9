using Abp.Application.Editions;
using Abp.Domain.Repositories;

namespace Peltafen.Compliance.Editions
{
    public class EditionManager : AbpEditionManager
    {
        public const string DefaultEditionName = "Standard";

        public EditionManager(IRepository<Edition> editionRepository) : base(editionRepository)
        {
        }
    }
}
