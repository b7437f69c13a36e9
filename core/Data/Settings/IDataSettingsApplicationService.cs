/*
 * Declares an application service that reads the data settings and updates them as one DTO.
 */
using System.Threading.Tasks;
using Abp.Application.Services;

namespace Peltafen.Compliance.Data.Settings
{
    public interface IDataSettingsApplicationService : IApplicationService
    {
        Task<DataSettingsEditDto> GetSettings();

        Task UpdateSettings(DataSettingsEditDto settings);
    }
}
