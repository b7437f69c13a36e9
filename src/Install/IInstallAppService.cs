/*
 * Application service contract for installation: it runs Setup from an InstallDto, returns app
 * settings JSON data and reports a database check.
 */
using System.Threading.Tasks;
using Abp;
using Abp.Application.Services;
using Abp.Dependency;
using Peltafen.Compliance.Install.Dto;

namespace Peltafen.Compliance.Install
{
    public interface IInstallAppService : IApplicationService, ITransientDependency
    {
        Task Setup(InstallDto input);

        AppSettingsJsonDto GetAppSettingsJson();

        CheckDatabaseOutput CheckDatabase();
    }
}
