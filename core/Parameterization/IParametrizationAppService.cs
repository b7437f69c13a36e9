using Abp.Application.Services;

namespace Peltafen.Compliance.Parameterization
{
    public interface IParametrizationAppService : IApplicationService
    {
    }
}
