using Abp.Application.Services;

namespace Peltafen.Compliance.Commons
{
    public interface ICommonsApplicationService : IApplicationService
    {
    }
}
